/*
 * Main window that creates its presenter, sets the view model as data context and writes each log
 * entry the view model announces into the rich text box, coloured by its prefix. Helpers run their
 * work through the dispatcher so callers on other threads can use them.
 */
using System;
using System.Windows;
using Fenvovan.LORRERIX.PostProcessor.Properties;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;

namespace Fenvovan.LORRERIX.PostProcessor
{
    public partial class View: IView
    {
        public View()
        {
            InitializeComponent();
            var presenter = new Presenter(this, new ViewModel());
            DataContext = presenter.ViewModel;
            Loaded += (sender, args) => presenter.OnLoad();
            // Text bindings update on lost focus by default; this pushes OutPath on every
            // keystroke instead.
            outPathTb.TextChanged += (sender, args) => outPathTb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            presenter.ViewModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName != "Log") return;
                presenter.ViewModel.StringBuilder.AppendLine(presenter.ViewModel.Log);
                var logEntry = presenter.ViewModel.Log + "\r";
                // "[ERROR]:" and any other text fall through to red.
                if (logEntry.StartsWith("[INFO]:"))
                    AppendText(richTextBox, logEntry, "Black");
                else if (logEntry.StartsWith("[WARNING]:"))
                    AppendText(richTextBox, logEntry, "DarkOrange");
                else
                    AppendText(richTextBox, logEntry, "Red");
            };
        }


        public void AppendText(RichTextBox box, string text, string color) => Dispatcher.Invoke(() =>
        {
            var brushConverter = new BrushConverter();
            var textRange = new TextRange(box.Document.ContentEnd, box.Document.ContentEnd) {Text = text};
            try
            {
                textRange.ApplyPropertyValue(TextElement.ForegroundProperty,brushConverter.ConvertFromString(color));
                box.ScrollToEnd();
            }
            catch (FormatException)
            {
            }
        });

        public void ExecuteOnUIThread(Action a) => Dispatcher.Invoke(a);

        public Window GetWindow() => this;
        /// <summary>
        /// Clears only the displayed log; the StringBuilder keeps every past entry.
        /// </summary>
        public void ClearLog() => Dispatcher.Invoke(() => { richTextBox.Document.Blocks.Clear(); });
    }
}
