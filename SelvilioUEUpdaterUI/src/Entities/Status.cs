namespace Selvilio.UEUpdaterUI.Entities
{
    /// <summary>
    /// The row of one part: whether the package has it, whether it is to be written and how far
    /// it has got.
    /// </summary>
    public class Status : NotificationBase
    {
        private bool? _availableStatus;
        private bool _shallUpdate;
        private StatusMessage _statusMessage;

        public bool ShallUpdate
        {
            get { return _shallUpdate; }
            set
            {
                _shallUpdate = value;
                OnPropertyChanged();
            }
        }

        public StatusMessage StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the loaded package has this part; null until a package is loaded.
        /// </summary>
        public bool? AvailableStatus
        {
            get { return _availableStatus; }
            set
            {
                _availableStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Idle and not to be updated. AvailableStatus stays as it is.
        /// </summary>
        public void HardReset()
        {
            StatusMessage = StatusMessage.Idle;
            ShallUpdate = false;
        }

        /// <summary>
        /// Idle and to be updated. AvailableStatus stays as it is.
        /// </summary>
        public void SoftReset()
        {
            StatusMessage = StatusMessage.Idle;
            ShallUpdate = true;
        }
    }
}
