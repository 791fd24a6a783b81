/*
 * Holds the window's bindable state: input and output paths, commands, an enabled flag and the
 * log. The path, command and IsStartEnabled setters raise PropertyChanged with their own name so
 * bindings refresh. Log raises nothing when set directly. The LogMessage, LogWarning and LogError
 * setters prefix the text with a severity tag, store it in Log and then call FlushLog, which
 * raises the Log notification the view listens for.
 */
using System.ComponentModel;
using System.Text;
using System.Windows.Input;

namespace Fenvovan.LORRERIX.PostProcessor
{
    public class ViewModel : INotifyPropertyChanged
    {
        private string _path = "";
        private string _outPath = "";
        private ICommand _runTransformCommand;
        private ICommand _locateFileCommand;
        private bool _isStartEnabled = true;

        /// <summary>
        /// Accumulates every logged line for the session; the view appends to it on each Log
        /// notification, and clearing the displayed log does not reset it.
        /// </summary>
        public StringBuilder StringBuilder { get; set; } = new StringBuilder();

        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                OnPropertyChanged("Path");
            }
        }

        public string OutPath
        {
            get => _outPath;
            set
            {
                _outPath = value;
                OnPropertyChanged("OutPath");
            }
        }

        private ICommand _outPathCommand;
        private ICommand _exportLogCommand;

        public ICommand ExportLogCommand
        {
            get => _exportLogCommand;
            set
            {
                _exportLogCommand = value;
                OnPropertyChanged("ExportLogCommand");
            }
        }

        public ICommand RunTransformCommand
        {
            get => _runTransformCommand;
            set
            {
                _runTransformCommand = value;
                OnPropertyChanged("RunTransformCommand");
            }
        }

        public bool IsStartEnabled
        {
            get => _isStartEnabled;
            set
            {
                _isStartEnabled = value;
                OnPropertyChanged("IsStartEnabled");
            }
        }

        public ICommand OutPathCommand
        {
            get => _outPathCommand;
            set
            {
                _outPathCommand = value;
                OnPropertyChanged("OutPathCommand");
            }
        }

        public ICommand LocateFileCommand
        {
            get => _locateFileCommand;
            set
            {
                _locateFileCommand = value;
                OnPropertyChanged("LocateFileCommand");
            }
        }

        /// <summary>
        /// Setting Log directly shows nothing until FlushLog runs; the Log* setters do both in that
        /// order so the view reads the new text when notified.
        /// </summary>
        public string Log { get; set; }

        public string LogMessage
        {
            set
            {
                // The prefix must match the one the view tests to pick the black colour.
                Log = "[INFO]: " + value;
                FlushLog();
            }
        }

        public string LogWarning
        {
            set
            {
                // Matches the view's "[WARNING]:" test, so warnings show dark orange.
                Log = "[WARNING]: " + value;
                FlushLog();
            }
        }

        public string LogError
        {
            set
            {
                // No view test matches this prefix; errors reach the red fallback branch.
                Log = "[ERROR]: " + value;
                FlushLog();
            }
        }

        public void FlushLog()
        {
            // Raising again for unchanged text makes the view append it again, so repeated
            // identical messages each appear.
            OnPropertyChanged(nameof(Log));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
