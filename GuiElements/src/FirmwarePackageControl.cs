/*
 * Lets the user load a firmware package from a file, then shows either the package's description
 * or the load error. The relay command reads the file at a given path and sets Package, the
 * FileSelection element's path and ErrorMessage together, with a flag telling OnPackageChanged
 * that the change comes from that load. A Package set any other way clears the file path and the
 * error instead. Description follows both Package and ErrorMessage, and a change to either raises
 * it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using FirmwarePackages;
using GalaSoft.MvvmLight.Command;
using SelvilioToolsFileFormats;

namespace GuiElements
{
    /// <summary>
    /// Interaction logic for FirmwarePackageControl.xaml
    /// </summary>
    public partial class FirmwarePackageControl : INotifyPropertyChanged
    {
        public static readonly DependencyProperty PackageProperty =
            DependencyProperty.Register("Package", typeof (FirmwarePackage), typeof (FirmwarePackageControl),
                                        new PropertyMetadata(FirmwarePackage.Empty, OnPackageChanged));

        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof (string), typeof (FirmwarePackageControl),
                                        new PropertyMetadata(string.Empty, OnPathChanged));

        /// <summary>
        /// Starts null, so under the ordinal comparison any first assignment, even of an empty
        /// string, counts as a change.
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// True only during TryLoadFirmwarePackage; finally resets it even when reading throws.
        /// </summary>
        private bool _loadingPackageFromPath;

        public FirmwarePackageControl()
        {
            // The command is created before InitializeComponent because the property raises no
            // change notification, so XAML bindings must find it already set.
            TryLoadFirmwarePackageCommand = new RelayCommand<string>(TryLoadFirmwarePackage);
            InitializeComponent();
        }

        public FirmwarePackage Package
        {
            get { return (FirmwarePackage) GetValue(PackageProperty); }
            set { SetValue(PackageProperty, value); }
        }

        public string Path
        {
            get { return (string) GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                // Both names are raised because Description reads ErrorMessage.
                var hasChanged = string.Compare(value, _errorMessage, StringComparison.Ordinal) != 0;
                _errorMessage = value;
                if (hasChanged)
                {
                    OnPropertyChanged("ErrorMessage");
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// A non-empty error replaces the package description.
        /// </summary>
        public string Description => string.IsNullOrEmpty(ErrorMessage)
                                         ? FirmwarePackageDisplay.GetPackageDescription(Package)
                                         : ErrorMessage;

        public System.Windows.Input.ICommand TryLoadFirmwarePackageCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        private static void OnPackageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisControl = d as FirmwarePackageControl;
            if (thisControl == null)
                return;

            // A Package from outside makes the old file path and error meaningless, so both are
            // cleared; during a load they are kept.
            if (!thisControl._loadingPackageFromPath)
            {
                thisControl.FileSelection.Path = string.Empty;
                thisControl.ErrorMessage = string.Empty;
            }

            thisControl.OnPropertyChanged("Package");
            thisControl.OnPropertyChanged("Description");
        }

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisControl = d as FirmwarePackageControl;
            if (thisControl == null)
                return;

            // Only notifies; setting Path loads nothing by itself.
            thisControl.OnPropertyChanged("Path");
        }

        private void TryLoadFirmwarePackage(string path)
        {
            try
            {
                _loadingPackageFromPath = true;
                // A blank or whitespace path unloads to the empty package without touching any
                // file.
                if (string.IsNullOrWhiteSpace(path))
                {
                    Package = FirmwarePackage.Empty;
                }
                else
                {
                    var package = FirmwarePackageFile.ReadPackage(path);
                    // The file is read before anything is set, so a read failure leaves the
                    // FileSelection path as it was.
                    FileSelection.Path = path;
                    Package = package;
                }
                ErrorMessage = string.Empty;
            }
            catch (Exception ex)
            {
                // The flag is still set here, so emptying Package afterwards does not wipe this
                // message or the file path.
                ErrorMessage = string.Format("Unable to load {0} as a firmware package due to exception: {1}",
                                             path, ex.Message);
                Package = FirmwarePackage.Empty;
            }
            finally
            {
                _loadingPackageFromPath = false;
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        protected override void OnPreviewDrop(DragEventArgs e)
        {
            if (!e.Handled)
            {
                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    // A drop sets this control's Path, not the FileSelection path, and loads
                    // nothing directly; text wins over files, and only the first file is taken.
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
    }
}
