/*
 * A path box with a browse button that keeps the chosen file in Path and can run Command with it.
 * A change to Path raises PropertyChanged and runs Command when the user typed the change or when
 * CommandExecution is AnyPathChange. A dialog pick skips that rule and runs Command once by
 * itself. The control is also a drag source, offering Path as a file and as text once the left
 * button has moved far enough, and a drop target that takes dropped text or the first dropped file
 * as Path.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace GuiElements
{
    /// <summary>
    /// Interaction logic for FileSelectionControl.xaml
    /// </summary>
    public partial class FileSelectionControl : INotifyPropertyChanged
    {
        /// <summary>
        /// The threshold is the smaller of the system's horizontal and vertical drag distances, but
        /// never below 3. System values 4 and 6 give 4; values 1 and 2 give 3.
        /// </summary>
        private static readonly double MinimumDistanceToStartDragging
            = Math.Max(3d, Math.Min(SystemParameters.MinimumHorizontalDragDistance,
                                    SystemParameters.MinimumVerticalDragDistance));

        /// <summary>
        /// Marks that no start position is recorded, since a real mouse position never equals
        /// negative infinity.
        /// </summary>
        private readonly Point _unsetPoint = new Point(double.NegativeInfinity, double.NegativeInfinity);

        /// <summary>
        /// Afterwards holds the folder of the last file picked, so the next dialog opens there.
        /// </summary>
        private string _lastDialogDirectory = string.Empty;

        private Point _mouseClickPosition;
        private bool _pathChangedByUser;

        /// <summary>
        /// True only while a dialog pick is written to Path, so that OnPathChanged does not run
        /// Command a second time.
        /// </summary>
        private bool _suppressExecutingCommand;

        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof (string), typeof (FileSelectionControl),
                                        new PropertyMetadata(string.Empty, OnPathChanged));

        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof (string), typeof (FileSelectionControl));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof (ICommand), typeof (FileSelectionControl));

        public static readonly DependencyProperty DialogProperty =
            DependencyProperty.Register("Dialog", typeof (FileDialog), typeof (FileSelectionControl));

        public static readonly DependencyProperty CommandExecutionProperty =
            DependencyProperty.Register("CommandExecution", typeof (CommandExecutionCondition),
                                        typeof (FileSelectionControl));

        public FileSelectionControl()
        {
            InitializeComponent();
        }

        public string Path
        {
            get { return (string) GetValue(PathProperty); }
            // Writes only on an ordinal difference, so assigning the same path again raises
            // nothing and runs no Command.
            set
            {
                if (string.Compare(value, Path, StringComparison.Ordinal) != 0)
                {
                    SetValue(PathProperty, value);
                }
            }
        }

        public string Filter
        {
            get { return (string) GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public FileDialog Dialog
        {
            get { return (FileDialog) GetValue(DialogProperty); }
            set { SetValue(DialogProperty, value); }
        }

        public CommandExecutionCondition CommandExecution
        {
            get { return (CommandExecutionCondition) GetValue(CommandExecutionProperty); }
            set { SetValue(CommandExecutionProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisControl = d as FileSelectionControl;
            if (thisControl == null)
                return;

            thisControl.OnPropertyChanged("Path");

            thisControl.ExecuteCommandIfAppropriate();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ShowDialog_OnClick(object sender, RoutedEventArgs e)
        {
            // The type is spelled out because the nested enum below shares the name FileDialog.
            // Dialog defaults to Open, the enum's zero value, since no default was registered.
            Microsoft.Win32.FileDialog fd;
            if (Dialog == FileDialog.Save)
            {
                fd = new SaveFileDialog();
            }
            else
            {
                fd = new OpenFileDialog();
            }

            fd.Filter = Filter;
            fd.InitialDirectory = _lastDialogDirectory;

            // ShowDialog returns a nullable bool, and only an explicit true counts, so a cancelled
            // dialog changes nothing.
            if (fd.ShowDialog() == true)
            {
                _lastDialogDirectory = System.IO.Path.GetDirectoryName(fd.FileName);

                _suppressExecutingCommand = true;
                Path = fd.FileName;
                _suppressExecutingCommand = false;

                ExecuteCommand();
            }
        }

        private void PathTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // A text change counts as the user's only if the box has keyboard focus at that
            // moment.
            _pathChangedByUser = ((TextBox) sender).IsKeyboardFocused;
        }

        private void ExecuteCommand()
        {
            var path = Path;
            if (Command != null)
            {
                // CanExecute receives the same path as Execute, so a command can refuse a path it
                // cannot use.
                if (Command.CanExecute(path))
                {
                    Command.Execute(path);
                }
            }
        }

        private void ExecuteCommandIfAppropriate()
        {
            if (!_suppressExecutingCommand)
            {
                // Under UserSelectionOnly, the default, only typed changes run Command here. The
                // flag is cleared before the command runs, so a Path change made by the command
                // itself is not taken as user input.
                if (_pathChangedByUser || CommandExecution == CommandExecutionCondition.AnyPathChange)
                {
                    _pathChangedByUser = false;
                    ExecuteCommand();
                }
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The start point comes from the first move seen with the button down, not from
                // the press itself.
                if (_mouseClickPosition == _unsetPoint)
                {
                    _mouseClickPosition = e.GetPosition(null);
                }

                if ((_mouseClickPosition - e.GetPosition(null)).Length > MinimumDistanceToStartDragging)
                {
                    // Package up the data and start drag
                    var be = PathTextBox.GetBindingExpression(TextBox.TextProperty);
                    // A typed path may still sit in the box without having reached Path; pushing
                    // it first makes the drag carry the text that is shown.
                    if (be != null && be.IsDirty)
                    {
                        be.UpdateSource();
                    }
                    var dataObject = new DataObject();
                    var path = Path;
                    dataObject.SetData(DataFormats.FileDrop, new[] {path});
                    dataObject.SetData(DataFormats.StringFormat, path);
                    // DoDragDrop returns only when the drag ends, and it offers a copy alone.
                    DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Copy);
                }

                e.Handled = true;
            }
            else
            {
                // Moving without the button resets the start point, so the next press measures
                // afresh.
                _mouseClickPosition = _unsetPoint;
            }
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            if (!e.Handled)
            {
                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    // Text data wins over file data, and of several dropped files only the first
                    // is used.
                    Path = (string) e.Data.GetData(DataFormats.StringFormat);
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    Path = ((string[]) e.Data.GetData(DataFormats.FileDrop))?.First() ?? string.Empty;
                }
                e.Handled = true;
            }
            base.OnPreviewDrop(e);
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (!e.Handled)
            {
                if (e.Data.GetDataPresent(DataFormats.StringFormat) ||
                    e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Offering Copy only for text or file data makes any other data show as not
                    // droppable.
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            }
            base.OnPreviewDragOver(e);
        }

        public enum FileDialog
        {
            Open,
            Save
        }

        /// <summary>
        /// UserSelectionOnly runs Command for typed or dialog-picked paths; AnyPathChange also runs
        /// it for bindings, drops and assignments from code.
        /// </summary>
        public enum CommandExecutionCondition
        {
            UserSelectionOnly,
            AnyPathChange
        }
    }
}
