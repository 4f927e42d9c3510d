/*
 * View model behind the firmware updater window. It turns a chosen package file and serial port
 * into an UpdaterManager, runs the update when DownloadAllCommand fires, and shows progress and
 * per-section status. Setting FirmwareFile or NoBaudSwitch calls FillCommand, which reads the
 * package, rebuilds the manager and marks which of the seven sections the package holds;
 * ResetStatus then puts each section's Status back into a starting state. During an update the
 * manager reports through a Reporter, which writes progress text, percentage and section states
 * back into this view model. LoadSettings restores the last port and package from settings.json at
 * construction, and SaveSettings writes them back before each update.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CodeLoader;
using CodeLoaderManagers;
using FirmwarePackages;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using GuiElements;
using Selvilio.Logging;
using Selvilio.UEUpdaterUI.Entities;
using Selvilio.Utility;
using NLog;
using SelvilioPrimitives;
using SelvilioToolsFileFormats;

namespace Selvilio.UEUpdaterUI.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts as Invalid, so DownloadAllCommand stays disabled until FillCommand builds a
        /// manager from a readable package.
        /// </summary>
        private UpdaterManager _command = UpdaterManager.Invalid;
        private string _aboutText;
        private string _coreString;
        private string _firmwareFile;
        private bool _inProgress;
        private bool _noBaudSwitch;
        private string _selectedPort;
        /// <summary>
        /// Keyed by section. Every key that Reporter and FillCommand index must be present, since
        /// both use the indexer and a missing key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<CodeCategoryType, Status> _statusDictionary;
        private int _taskProgressPercent;
        private string _statusMessage = $"{Entities.StatusMessage.Idle.GetEnumDescription()}";
        /// <summary>
        /// Reused across runs. Restart zeroes it at the start of each update, and it is stopped on
        /// both the boot-check failure path and the success path.
        /// </summary>
        private readonly Stopwatch _totalStopWatch = new Stopwatch();
        private ObservableCollection<string> _uePorts = new ObservableCollection<string>();
        /// <summary>
        /// Defaults to true, and every hard reset of the status sets it back to true, so
        /// configuration is written unless the user unchecks it after loading a package.
        /// </summary>
        private bool _writeConfig = true;


        public MainViewModel()
        {
            DownloadAllCommand = new RelayCommand(DownloadAllCommandExecute, DownloadAllCommandCanExecute);
            DropCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<string>(DropCommandExecute, DropCommandCanExecute);
            WriteConfigCommand = new RelayCommand(WriteConfigCommandExecute, WriteConfigCommandCanExecute);
            // Seven sections, each flagged for update and set to Idle. The dictionary must exist
            // before LoadSettings runs, because restoring the package path reaches ResetStatus,
            // which walks it.
            StatusDictionary = new Dictionary<CodeCategoryType, Status>
            {
                {CodeCategoryType.SelvilioCore, new Status() {ShallUpdate = true, StatusMessage = Entities.StatusMessage.Idle}},
                {CodeCategoryType.BasebandSecMain, new Status() {ShallUpdate = true, StatusMessage = Entities.StatusMessage.Idle}},
                {CodeCategoryType.BasebandRo, new Status() {ShallUpdate = true, StatusMessage = Entities.StatusMessage.Idle}},
                {CodeCategoryType.ApplicationSecMain, new Status() {ShallUpdate = true, StatusMessage = Entities.StatusMessage.Idle}},
                {CodeCategoryType.ApplicationRo, new Status() {ShallUpdate = true, StatusMessage = Entities.StatusMessage.Idle}},
                {CodeCategoryType.Configuration, new Status() {ShallUpdate = true, StatusMessage = Entities.StatusMessage.Idle}},
                {CodeCategoryType.FrontEndConfiguration, new Status() {ShallUpdate = true, StatusMessage = Entities.StatusMessage.Idle}}
            };
            // Restoring the package path goes through the FirmwareFile setter, so a saved package
            // is read and checked during construction.
            LoadSettings();
        }

        public Dictionary<CodeCategoryType, Status> StatusDictionary
        {
            get { return _statusDictionary; }
            set
            {
                _statusDictionary = value;
                RaisePropertyChanged(nameof(StatusDictionary));
            }
        }

        public ICommand DownloadAllCommand { get; set; }
        public ICommand DropCommand { get; set; }

        public string FirmwareFile
        {
            get { return _firmwareFile; }
            set
            {
                // Quotes are stripped so a path copied with surrounding double quotes still passes
                // File.Exists. The setter then rebuilds the manager with a hard reset, so each new
                // path clears earlier results.
                _firmwareFile = value.Trim('"');
                RaisePropertyChanged(nameof(FirmwareFile));
                FillCommand(true);
            }
        }

        public string AboutText
        {
            get { return _aboutText; }
            set
            {
                _aboutText = value;
                RaisePropertyChanged(nameof(AboutText));
            }
        }

        public string SelectedPort
        {
            get { return _selectedPort; }
            set
            {
                if (_selectedPort != value)
                {
                    _selectedPort = value;
                    RaisePropertyChanged(nameof(SelectedPort));
                    // A port change updates the existing manager in place rather than rebuilding
                    // it, so the loaded package and section states survive the change.
                    if (_command != null)
                        _command.Port = _selectedPort;
                }
            }
        }

        public string CoreString
        {
            get { return _coreString; }
            set
            {
                _coreString = value;
                RaisePropertyChanged(nameof(CoreString));
            }
        }

        public bool WriteConfig
        {
            get { return _writeConfig; }
            set
            {
                _writeConfig = value;
                RaisePropertyChanged(nameof(WriteConfig));
            }
        }

        public bool NoBaudSwitch
        {
            get { return _noBaudSwitch; }
            set
            {
                _noBaudSwitch = value;
                // Connection and baud parameters are fixed only when the manager is built, so
                // toggling this rebuilds it through FillCommand.
                FillCommand(true);
                RaisePropertyChanged(nameof(NoBaudSwitch));
            }
        }

        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;
                RaisePropertyChanged(nameof(InProgress));
            }
        }

        public int TaskProgressPercent
        {
            get { return _taskProgressPercent; }
            set
            {
                _taskProgressPercent = value;
                RaisePropertyChanged(nameof(TaskProgressPercent));
            }
        }


        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                RaisePropertyChanged(nameof(StatusMessage));
            }
        }

        public ICommand WriteConfigCommand { get; set; }

        public ObservableCollection<string> UePorts
        {
            get { return _uePorts; }
            set
            {
                _uePorts = value;
                RaisePropertyChanged(nameof(UePorts));
            }
        }

        private bool DownloadAllCommandCanExecute(object arg)
        {
            // Enabled only when a real port is chosen (not the selector's placeholder text), a
            // file path is set, no update is running, and FillCommand produced a usable manager.
            return !string.Equals(SelectedPort, ComPortSelector.NoComPortText, StringComparison.Ordinal) && !string.IsNullOrEmpty(FirmwareFile) && !InProgress && _command != UpdaterManager.Invalid;
        }

        /// <summary>
        /// This is async void and nothing awaits it, so every failure has to be caught here; the
        /// catch blocks turn errors into CoreString and StatusMessage text.
        /// </summary>
        private async void DownloadAllCommandExecute(object obj)
        {
            TaskProgressPercent = 0;
            CoreString = string.Empty;
            ResetStatus();
            try
            {
                // Port and package are saved before the update starts, so they are kept even if
                // the update then fails.
                SaveSettings();

                if (_command == null)
                    throw new InvalidOperationException($"Null {nameof(_command)}");

                _totalStopWatch.Restart();

                // While InProgress is set, the CanExecute checks of all three commands return
                // false, until the finally block clears it.
                InProgress = true;
                StatusMessage = $"{Entities.StatusMessage.InProgress.GetEnumDescription()}";

                CoreString = "Updating...";

                // With WriteConfig set, the whole package is written; otherwise only the cores are
                // written and the configuration sections are left alone. Both paths use the
                // incremental policy.
                if (WriteConfig)
                    await _command.UpdateAll(ProgramPolicy.Incremental);
                else
                    await _command.UpdateCores(ProgramPolicy.Incremental);

                // The boot check runs only when the package has cores for all three slots:
                // Application, Secondary and Device. If any of them is missing, success is
                // reported right after the write.
                if (_command.Package.Cores.Any(c => c.ImageSlot == FirmwareCoreImageSlot.Application) &&
                    _command.Package.Cores.Any(c => c.ImageSlot == FirmwareCoreImageSlot.Secondary) &&
                    _command.Package.Cores.Any(c => c.ImageSlot == FirmwareCoreImageSlot.Device))
                {
                    StatusMessage = "UE has accepted the firmware package; checking to see that it successfully verifies the images";

                    // The listener opens on the port the manager used, is given one minute, and
                    // ignores its progress callback. The using block disposes it before the
                    // success message is built.
                    using (var bootManager = new BootDetectionManager(_command.Port))
                    {
                        var detectionResult = await bootManager.ListenForSuccessfulBootImageVerification(TimeSpan.FromMinutes(1), _ =>
                        {
                        });

                        Log.Debug($"{detectionResult.Message}");

                        _totalStopWatch.Stop();

                        // A failed verification ends the run here with an explanatory message; the
                        // finally block still clears InProgress.
                        if (detectionResult != BootDetectionManager.Success)
                        {
                            string message = $"Update completed successfully but the UE did not reboot successfully; please check that you used the correct firmware package for your UE";
                            StatusMessage = message;
                            Log.Info($" !! {message}");
                            return;
                        }
                    }
                }

                _totalStopWatch.Stop();

                Log.Info($" !! UE updated successfully.");
                StatusMessage = $"{Entities.StatusMessage.Completed.GetEnumDescription()} - ";
                // Example: 95 s elapsed is at least a minute, so it shows 1.58 mins; 42.347 s
                // shows 42.35 secs.
                if (_totalStopWatch.Elapsed >= TimeSpan.FromMinutes(1))
                    StatusMessage += $"[ Time Taken : {Math.Round(_totalStopWatch.Elapsed.TotalMinutes, 2)} mins ]";
                else
                    StatusMessage += $"[ Time Taken : {Math.Round(_totalStopWatch.Elapsed.TotalSeconds, 2)} secs ]";
            }
            catch (AggregateException ex)
            {
                Log.Error($"Error : {ex.Message}");

                // Inner messages are joined with commas, so inner errors "A" and "B" show as
                // "A,B". This catch must stay ahead of the general Exception catch to be reached.
                var errorMessage = string.Join(",", ex.InnerExceptions.Select(e => e.Message));

                CoreString = $" Firmware package failed to update: {errorMessage}";
                StatusMessage = $"{Entities.StatusMessage.Failed.GetEnumDescription()}: {errorMessage}";
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error($"Error : {ex.Message}");

                // For access errors only the raw message goes into CoreString, and StatusMessage
                // carries just the Failed text.
                CoreString = ex.Message;
                StatusMessage = $"{Entities.StatusMessage.Failed.GetEnumDescription()}";
            }
            catch (Exception ex)
            {
                Log.Error($"Error : {ex.Message}");

                CoreString = $" Firmware package failed to update. {ex.Message}";
                StatusMessage = $"{Entities.StatusMessage.Failed.GetEnumDescription()}: {ex.Message}";
            }
            finally
            {
                InProgress = false;
                // WPF caches CanExecute results; this asks it to query them again now that
                // InProgress is false, which re-enables the buttons.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool DropCommandCanExecute(string arg)
        {
            return !InProgress;
        }

        private void DropCommandExecute(string filePath)
        {
            // Only the path is set here; the FirmwareFile setter does the quote trimming and the
            // reload.
            FirmwareFile = filePath;
        }

        private bool WriteConfigCommandCanExecute(object obj)
        {
            return !InProgress;
        }

        private void WriteConfigCommandExecute(object obj)
        {
            // Assigning the current value only re-raises the change notification. ResetStatus then
            // applies the checkbox state to how the configuration sections are shown.
            WriteConfig = _writeConfig;
            ResetStatus();
        }

        /// <summary>
        /// Reloads the package and rebuilds the manager. A missing or unreadable file returns right
        /// after the hard reset, leaving AboutText empty and the manager Invalid.
        /// </summary>
        private void FillCommand(bool isForceHardReset)
        {
            // The hard reset runs first: WriteConfig goes back to true and every section is
            // hard-reset, before the old manager is dropped.
            ResetStatus(isForceHardReset);
            AboutText = string.Empty;
            _command = UpdaterManager.Invalid;


            if (string.IsNullOrEmpty(FirmwareFile) || !File.Exists(FirmwareFile))
                return;

            FirmwarePackage package;

            try
            {
                package = FirmwarePackageFile.ReadPackage(FirmwareFile);
            }
            catch (Exception e)
            {
                // A read failure is shown in a dialog and its full detail is written only to the
                // log file.
                MessageBox.Show($"Invalid fwpkg file: {e.Message}");
                LoggingAssistance.LogExceptionDetailToFileOnly(e);
                return;
            }

            StatusMessage = $"{Entities.StatusMessage.Idle.GetEnumDescription()}";
            CoreString = string.Empty;

            // NoBaudSwitch chooses one-shot connection mode with the default timeout and 50 ms as
            // the third value, plus ForbidRateSwitch baud parameters. Otherwise all defaults are
            // used. Throttling is off in both cases.
            var connectionParameters = NoBaudSwitch
                ? new SessionConnectionParameters(
                    SessionConnectionParameters.ConnectionMode.OneShot,
                    SessionConnectionParameters.Default.Timeout,
                    TimeSpan.FromMilliseconds(50))
                : SessionConnectionParameters.Default;

            // A failure to construct the manager shows the same dialog as an unreadable file and
            // puts the manager back to Invalid.
            try
            {
                _command = new UpdaterManager(
                    SelectedPort,
                    package,
                    new Reporter(this),
                    connectionParameters,
                    NoBaudSwitch ? EndpointBaudParameters.ForbidRateSwitch : EndpointBaudParameters.Default,
                    EndpointThrottlingParameters.Unthrottled);
            }
            catch (Exception e)
            {
                MessageBox.Show($"Invalid fwpkg file: {e.Message}");
                LoggingAssistance.LogExceptionDetailToFileOnly(e);
                _command = UpdaterManager.Invalid;
            }

            // A section counts as available when the package holds data for it: a core slot with
            // non-empty Data, at least one configuration key with a set value, or non-empty
            // front-end config. This slot mapping, such as BasebandRo from Device and
            // ApplicationRo from NonSecure, decides which rows count as present. A null manager
            // gives false, because a lifted comparison with null is false.
            StatusDictionary[CodeCategoryType.SelvilioCore].AvailableStatus = _command?.Package.GetCoreOfType(FirmwareCoreImageSlot.Base).Data.Length > 0;
            StatusDictionary[CodeCategoryType.BasebandRo].AvailableStatus = _command?.Package.GetCoreOfType(FirmwareCoreImageSlot.Device).Data.Length > 0;
            StatusDictionary[CodeCategoryType.BasebandSecMain].AvailableStatus = _command?.Package.GetCoreOfType(FirmwareCoreImageSlot.Secondary).Data.Length > 0;
            StatusDictionary[CodeCategoryType.ApplicationSecMain].AvailableStatus = _command?.Package.GetCoreOfType(FirmwareCoreImageSlot.Application).Data.Length > 0;
            StatusDictionary[CodeCategoryType.ApplicationRo].AvailableStatus = _command?.Package.GetCoreOfType(FirmwareCoreImageSlot.NonSecure).Data.Length > 0;
            StatusDictionary[CodeCategoryType.Configuration].AvailableStatus = _command?.Package.Configuration.KeysWithSetValue.Length > 0;
            StatusDictionary[CodeCategoryType.FrontEndConfiguration].AvailableStatus = _command?.Package.FrontEndConfig.Length > 0;
            // Either kind of configuration triggers a warning, because the hard reset above has
            // just set WriteConfig back to true.
            if (StatusDictionary[CodeCategoryType.Configuration].AvailableStatus.Value || StatusDictionary[CodeCategoryType.FrontEndConfiguration].AvailableStatus.Value)
            {
                StatusMessage = $"{Entities.StatusMessage.Warning.GetEnumDescription()} - This package contains configuration settings." +
                                $"You should only update the device with these settings if you are prepared to lose production configuration. " +
                                $"Un-check the 'Write Config.' box if you do not want to do this.";
            }

            AboutText = _command?.Package?.About;
            TaskProgressPercent = 0;
            // This soft pass uses the new availability: present sections are soft-reset, absent
            // ones hard-reset. It ends by setting StatusMessage to empty.
            ResetStatus();
        }

        /// <summary>
        /// On a hard reset, WriteConfig becomes true and every section is hard-reset. Otherwise an
        /// available section is soft-reset, except that with WriteConfig off the two configuration
        /// sections are only set to Idle. Sections with null or false availability are hard-reset.
        /// Example: with WriteConfig off, an available Configuration row shows Idle while an
        /// available BasebandRo row is soft-reset.
        /// </summary>
        private void ResetStatus(bool isForceHardReset = false)
        {
            if (isForceHardReset)
                WriteConfig = true;

            foreach (var item in StatusDictionary)
            {
                if (item.Value.AvailableStatus != null)
                {
                    if (item.Value.AvailableStatus.Value && !isForceHardReset)
                    {
                        if (!_writeConfig)
                        {
                            if (item.Key != CodeCategoryType.Configuration &&
                                item.Key != CodeCategoryType.FrontEndConfiguration)
                                item.Value.SoftReset();
                            else
                                item.Value.StatusMessage = Entities.StatusMessage.Idle;
                            continue;
                        }
                        item.Value.SoftReset();
                        continue;
                    }
                }

                item.Value.HardReset();
            }
            StatusMessage = string.Empty;
        }

        public void SaveSettings()
        {
            // Uses the same two keys that LoadSettings reads back.
            var settings = new Dictionary<string, string>
            {
                {"ComPort", SelectedPort},
                {"LastUsedPackage", FirmwareFile}
            }.ToImmutableDictionary();

            SavedSettings.Save("settings.json", settings);
        }

        public void LoadSettings()
        {
            var settings = SavedSettings.Load("settings.json");

            // The array is ordered so ComPort is applied before LastUsedPackage. The package
            // setter builds the manager from SelectedPort, so the restored port must already be in
            // place. Keys missing from the file are skipped.
            var actionsForSettings = new[]
            {
                new KeyValuePair<string, Action<string>>("ComPort", s => SelectedPort = s),
                new KeyValuePair<string, Action<string>>("LastUsedPackage", s => FirmwareFile = s)
            };

            foreach (var action in actionsForSettings)
            {
                string value;
                if (settings.TryGetValue(action.Key, out value))
                    action.Value(value);
            }
        }
    }

    /// <summary>
    /// Forwards loader progress into MainViewModel. Every report is logged and shown in CoreString,
    /// and section updates are mapped onto StatusDictionary entries.
    /// </summary>
    internal class Reporter : IProgress<CodeLoaderReport>
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly MainViewModel _mainViewModel;

        public Reporter(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }

        public void Report(CodeLoaderReport report)
        {
            Log.Info(report.Description);
            // The percentage is taken only when the report carries one, so the bar keeps its last
            // value during text-only reports.
            if (report.HasPercentage)
            {
                _mainViewModel.TaskProgressPercent = report.Percentage;
                _mainViewModel.CoreString = $"{report.Description}";
            }
            else
            {
                _mainViewModel.CoreString = $"{report.Description}";
            }

            // With no CodeLoaderStatus the switch value is null and matches no case, so only the
            // text changes. Section types not listed are ignored as well.
            switch (report.CodeLoaderStatus?.SectionType)
            {
                case SectionType.SelvilioCore:
                    UpdateFirmwarePackageItemStatus(CodeCategoryType.SelvilioCore, report.CodeLoaderStatus.SectionUpdateStatus);
                    break;
                case SectionType.BasebandSecMain:
                    UpdateFirmwarePackageItemStatus(CodeCategoryType.BasebandSecMain, report.CodeLoaderStatus.SectionUpdateStatus);
                    break;
                case SectionType.BasebandRo:
                    UpdateFirmwarePackageItemStatus(CodeCategoryType.BasebandRo, report.CodeLoaderStatus.SectionUpdateStatus);
                    break;
                case SectionType.ApplicationSecMain:
                    UpdateFirmwarePackageItemStatus(CodeCategoryType.ApplicationSecMain, report.CodeLoaderStatus.SectionUpdateStatus);
                    break;
                case SectionType.ApplicationRo:
                    UpdateFirmwarePackageItemStatus(CodeCategoryType.ApplicationRo, report.CodeLoaderStatus.SectionUpdateStatus);
                    break;
                case SectionType.FrontEndConfiguration:
                    UpdateFirmwarePackageItemStatus(CodeCategoryType.FrontEndConfiguration, report.CodeLoaderStatus.SectionUpdateStatus);
                    break;
                case SectionType.Configuration:
                    UpdateFirmwarePackageItemStatus(CodeCategoryType.Configuration, report.CodeLoaderStatus.SectionUpdateStatus);
                    break;
            }
        }

        private void UpdateFirmwarePackageItemStatus(CodeCategoryType codeCategoryType, SectionUpdateStatus sectionUpdateStatus)
        {
            // Loader states map onto display states, with NotRequired shown as AlreadyLoaded. Any
            // other value throws ArgumentOutOfRangeException, which propagates out of Report to
            // its caller.
            switch (sectionUpdateStatus)
            {
                case SectionUpdateStatus.Ready:
                    _mainViewModel.StatusDictionary[codeCategoryType].StatusMessage = StatusMessage.Idle;
                    break;
                case SectionUpdateStatus.NotRequired:
                    _mainViewModel.StatusDictionary[codeCategoryType].StatusMessage = StatusMessage.AlreadyLoaded;
                    break;
                case SectionUpdateStatus.InProgress:
                    _mainViewModel.StatusDictionary[codeCategoryType].StatusMessage = StatusMessage.InProgress;
                    break;
                case SectionUpdateStatus.Completed:
                    _mainViewModel.StatusDictionary[codeCategoryType].StatusMessage = StatusMessage.Completed;
                    break;
                case SectionUpdateStatus.Failed:
                    _mainViewModel.StatusDictionary[codeCategoryType].StatusMessage = StatusMessage.Failed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sectionUpdateStatus), sectionUpdateStatus, null);
            }
        }
    }
}
