/*
 * Drives the batch conversion for the UI. OnLoad binds the view model's commands to folder
 * pickers, log export and a start action that runs the conversion on a BackgroundWorker thread.
 * PerformTransforms walks the source folder tree and writes each converted file under the output
 * folder, at the same relative path, with an "MI_" prefix. Progress, warnings and errors go to the
 * ViewModel log properties. Each .xsl file goes through PostProcessorXsl and needs a matching
 * .xsl.xml file, and each .ini file goes through PostProcessorIni and needs a same-named DLL of
 * product version 20.2.155 or higher. A failing file is logged and skipped, while an error outside
 * the per-file handlers ends the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace Fenvovan.LORRERIX.PostProcessor
{
    public class Presenter
    {

        public IView View { get; }
        public ViewModel ViewModel { get; }

        public Presenter(IView view, ViewModel vm)
        {
            View = view;
            ViewModel = vm;
        }

        public void OnLoad()
        {
            // Each click creates a new BackgroundWorker that runs RunTransformCommand in DoWork,
            // off the UI thread. No completion or error handler is attached.
            ViewModel.RunTransformCommand = new SimpleCmd(() =>
            {
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (sender, e) => RunTransformCommand();
                backgroundWorker.RunWorkerAsync();
            });
            ViewModel.LocateFileCommand = new SimpleCmd(LocateFileCommand); 
            ViewModel.OutPathCommand = new SimpleCmd(OutPathCommand);
            ViewModel.ExportLogCommand = new SimpleCmd(ExportLog);

        }

        private void ExportLog()
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*",
            };
            var result = saveFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so comparing with true writes the file only on
            // confirm, not on cancel or null.
            if (result == true)
            {
                File.WriteAllText(saveFileDialog.FileName, ViewModel.StringBuilder.ToString());
            }
        }

        private void LocateFileCommand()
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Select Source Folder...";
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                ViewModel.Path = folderBrowserDialog.SelectedPath;
            }
        }
        private void OutPathCommand()
        {
            var outPathDialog = new FolderBrowserDialog();
            outPathDialog.Description = "Select Destination Folder...";
            var result = outPathDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                ViewModel.OutPath = outPathDialog.SelectedPath;
            }
        }


        private void RunTransformCommand()
        {
            // IsStartEnabled stays cleared for the whole run. PerformTransforms catches exceptions
            // from its own body, so the reset below is reached after failed files too.
            ViewModel.IsStartEnabled = false;
            View.ClearLog();
            ViewModel.StringBuilder.Clear();
            PerformTransforms(ViewModel.Path, ViewModel.OutPath);
            ViewModel.IsStartEnabled = true;
        }

        private void PerformTransforms(string path, string outPath)
        {

            // These two files are never converted from the source root. When the output folder
            // differs they are copied there as-is, and both must exist in the source folder: a
            // missing one makes File.Copy throw, and the outer catch ends the run before any
            // conversion.
            var filesToIgnore = new[] {"PP.xsl", "PP.xsl.Settings"};
            try
            {
                ViewModel.LogMessage= $"Conversion started {DateTime.Now:F}";

                if (!Directory.Exists(path))
                {
                    ViewModel.LogError = $"Source directory {path} does not exist";
                    return;
                }

                // An empty or blank output path means writing into the source folder, so outputs
                // sit next to their inputs with the MI_ prefix.
                if (string.IsNullOrWhiteSpace(outPath))
                {
                    outPath = path;
                }
                else
                {
                    if (!Directory.Exists(outPath))
                    {
                        ViewModel.LogWarning = $"Destination folder does not exist. Creating one...";
                        Directory.CreateDirectory(outPath);
                        ViewModel.LogWarning = $"Created destination folder {Path.GetFullPath(outPath)}";
                    }

                    // Move unchanged file including settings to out path
                    if (path != outPath)
                    {
                        foreach (var fileIgnore in filesToIgnore)
                        {
                            
                            var sourceFile = Path.Combine(path, fileIgnore);
                            var destFile = Path.Combine(outPath, fileIgnore);
                            File.Copy(sourceFile, destFile, true);
                        }
                    }
                }

                // Both searches are recursive. The .xsl files come first in the list, then the
                // .ini files.
                var allInputFiles = Directory.GetFiles(path, "*.xsl", SearchOption.AllDirectories).ToList();
                allInputFiles.AddRange(Directory.GetFiles(path, "*.ini", SearchOption.AllDirectories));
                if (allInputFiles.Count == 0)
                {
                    ViewModel.LogWarning = $"No .xsl/.ini files have been found in the source folder";
                    ViewModel.LogWarning = $"Stopping the application";
                    return;
                }

                // Only the copies at the root of the source folder are skipped; files with the
                // same name in subfolders are still converted. "MI_" files are outputs of an
                // earlier run and are skipped everywhere.
                var unwantedFiles = filesToIgnore.Select(x => new FileInfo(Path.Combine(path, x)).FullName).ToList();
                
                foreach (var inputFile in allInputFiles)
                {
                    var fileName = Path.GetFileName(inputFile);
                    if (unwantedFiles.Contains(inputFile) || fileName.StartsWith("MI_", StringComparison.Ordinal)) { continue; }
                    ViewModel.LogMessage = $"Started working on file {inputFile}";
                    var finalName = "MI_" + fileName;
                    // Example: with path "C:\src" and input "C:\src\a\b\x.xsl", the remainder
                    // "a\b\x.xsl" gives subDir "a\b" and outFile outPath\a\b\MI_x.xsl. A file
                    // directly in the source folder gets an empty subDir.
                    var subDir = Path.GetDirectoryName(inputFile.Substring(path.Length).TrimStart('\\', '/'))!;
                    var outFile = Path.Combine(outPath, subDir, finalName);
                    // The target folder is created before the file is checked, so it exists even
                    // when this file is later skipped.
                    Directory.CreateDirectory(Path.GetDirectoryName(outFile)!);
                    ViewModel.LogMessage = $"Destination: {outFile}";
                    if (File.Exists(outFile))
                    {
                        ViewModel.LogWarning = $"Destination file {outFile} already exists and will be overwritten";
                    }

                    if (Path.GetExtension(inputFile).Equals(".ini", StringComparison.InvariantCultureIgnoreCase))
                    {
                        PostProcessorIni postProcessorIni;
                        
                        //Locating dlls
                        var dllToProcess = Path.Combine(Path.GetDirectoryName(inputFile)!, $"{Path.GetFileNameWithoutExtension(inputFile)}.dll");
                        if (!File.Exists(dllToProcess))
                        {
                            ViewModel.LogError = $"Expecting DLL file {dllToProcess}, but the file does not exist";
                            continue;
                        }

                        // Check version of PP
                        var versionInfo = FileVersionInfo.GetVersionInfo(dllToProcess);
                        if (versionInfo.ProductVersion == null)
                        {
                            ViewModel.LogError = $@"Cannot determine DLL {dllToProcess} file version info";
                            continue;
                        }
                        var versionParts = versionInfo.ProductVersion.Split(new[] { '.' });
                        if (versionParts.Length < 3)
                        {
                            ViewModel.LogError = $@"Product version info for {dllToProcess} is in unexpected format {versionInfo.ProductVersion} (expected x.x.x)";
                            continue;
                        }

                        var theMinorVersion = 0;
                        var theBuildVersion = 0;
                        if (!int.TryParse(versionParts[0], out var theMajorVersion) ||
                            !int.TryParse(versionParts[1], out theMinorVersion) || 
                            !int.TryParse(versionParts[2], out theBuildVersion))
                        {
                            ViewModel.LogError = $@"Product version info for {dllToProcess} has unexpected value. Expected format is three integers separated by a dot (e.g. 20.2.155)";
                            continue;
                        }

                        // Version compares component by component, so 20.2.155 itself passes,
                        // while 20.2.154 or 19.9.999 is skipped with a warning.
                        if (new Version(theMajorVersion, theMinorVersion, theBuildVersion) < new Version(20, 2, 155))
                        {
                            ViewModel.LogWarning = $"Product version info for {dllToProcess} too low, must be > 20.2.155";
                            continue;
                        }


                        postProcessorIni = new PostProcessorIni(inputFile, outFile);
                        // The DLL is copied before the transform runs, so if the transform fails
                        // the copied DLL is left in the output anyway.
                        File.Copy(dllToProcess, Path.ChangeExtension(outFile, ".dll"), true);
                        try
                        {
                            postProcessorIni.Transform();
                        }
                        catch (Exception ex)
                        {
                            ViewModel.LogError = $"Error processing file {inputFile}";
                            ViewModel.LogError = ex.Message;
                            continue;
                        }
                    }
                    else if (Path.GetExtension(inputFile).Equals(".xsl", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var postProcessorXsl = new PostProcessorXsl(inputFile, outFile);
                        // The pair file is the input name plus ".xml", for example x.xsl.xml. It
                        // is checked before Transform and copied beside the output as MI_x.xsl.xml
                        // only after Transform succeeds, so a failed file leaves no .xml copy.
                        try
                        {
                            //Check if the corresponding Part.xml is available
                            if (!File.Exists(inputFile + ".xml"))
                            {
                                throw new Exception("Xml part of xml/xsl pair does not exist");
                            }
                            postProcessorXsl.Transform();
                            File.Copy(inputFile + ".xml", outFile + ".xml", true);
                        }
                        catch (Exception ex)
                        {
                            ViewModel.LogError = $"Error processing file {inputFile}";
                            ViewModel.LogError = ex.Message;
                            continue;
                        }
                    }
                    // Reached only when the branch for this file did not skip to the next one.
                    ViewModel.LogMessage = $"Procession document {inputFile} was successful";
                }

                ViewModel.LogMessage = "All documents have been processed";
            }
            catch (Exception er)
            {
                // Anything thrown outside the per-file try blocks, such as a failed copy, folder
                // creation or file search, lands here and ends the loop. The remaining files are
                // not processed.
                ViewModel.LogError = "Unexpected error occurred!";
                ViewModel.LogError = er.Message;
            }
            finally
            {
                // The end time is logged on every path, including the early returns for a missing
                // source folder or an empty file list.
                ViewModel.LogMessage = $"Conversion ended {DateTime.Now:F}";
            }
        }
    }
}
