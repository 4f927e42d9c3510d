/*
 * Lets the user pick a serial port from a live list. The choice is exposed as ComPort, a
 * dependency property holding a listed name or an empty string, and as ComPortText, the display
 * form in which an empty choice reads "None". The option list is rebuilt from an observable of
 * port names, and when the selected port drops out of a new list the selection is cleared. Every
 * value written to ComPort, whether through the setter or through coercion, is checked against the
 * current options.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using SelvilioPrimitives;
using Selvilio.Utility;

namespace GuiElements
{
    public partial class ComPortSelector : INotifyPropertyChanged
    {
        public const string NoComPortText = "None";
        private IReadOnlyList<string> _comPortTextOptions;

        public static readonly DependencyProperty ComPortProperty =
            DependencyProperty.Register("ComPort", typeof (string),
                                        typeof (ComPortSelector),
                                        new FrameworkPropertyMetadata(string.Empty, OnComPortChanged, CoerceComport));

        /// <summary>
        /// Uses the machine's current ports and their change stream, and delivers updates on the
        /// dispatcher of the thread that creates the control.
        /// </summary>
        public ComPortSelector()
            : this(ComPortMonitor.GetComPorts(), ComPortMonitor.ComPortsObservable, DispatcherScheduler.Current) {}

        public ComPortSelector(ImmutableArray<string> initial, IObservable<ImmutableArray<string>> comPortsObservable, IScheduler scheduler)
        {
            InitializeComponent();
            ComPortTextOptions = initial.Insert(0, NoComPortText);
            // The first list and every update put "None" first, so the list always offers a no-port choice.
            // ObserveOn keeps the setter and the dependency property it touches on the scheduler.
            comPortsObservable.ObserveOn(scheduler).Subscribe(x => { ComPortTextOptions = x.Insert(0, NoComPortText); });
        }

        public IReadOnlyList<string> ComPortTextOptions
        {
            get { return _comPortTextOptions; }
            private set
            {
                // The list is replaced only when CompareSequence returns nonzero, so an unchanged
                // update raises no notification. Example: with COM3 selected, an update to [COM4]
                // gives ["None", "COM4"]. COM3 is missing, so ComPort is cleared and ComPortText
                // reads "None". Because "None" is always listed, an empty selection is never
                // cleared again.
                if (_comPortTextOptions == null || _comPortTextOptions.CompareSequence(value) != 0)
                {
                    _comPortTextOptions = value;
                    if (!_comPortTextOptions.Contains(ComPortText))
                    {
                        ComPort = string.Empty;
                    }
                    OnPropertyChanged("ComPortTextOptions");
                }
            }
        }

        public string ComPortText
        {
            get
            {
                var comPort = ComPort;
                return string.IsNullOrWhiteSpace(comPort) ? NoComPortText : comPort;
            }
            set
            {
                // Writing "None" maps to an empty ComPort, and any text not in the list also
                // clears the selection.
                if (ComPortTextOptions.Contains(value))
                {
                    ComPort = string.CompareOrdinal(value, NoComPortText) == 0 ? string.Empty : value;
                }
                else
                {
                    ComPort = string.Empty;
                }
            }
        }

        public string ComPort
        {
            get { return (string) GetValue(ComPortProperty); }
            set
            {
                var validCom = GetValidComport(value);

                // The value is validated before the comparison, so an unlisted name and a current
                // empty value count as equal and nothing is set.
                if (string.CompareOrdinal(validCom, ComPort) != 0)
                {
                    SetValue(ComPortProperty, validCom);
                }
                
            }
        }

        /// <summary>
        /// Runs on every SetValue, including binding updates that never go through the CLR setter.
        /// A null value is treated as empty.
        /// </summary>
        private static object CoerceComport(DependencyObject d, object basevalue)
        {
            var cp = d as ComPortSelector;
            var validCom = basevalue as string ?? string.Empty;
            return cp.GetValidComport(validCom);
        }

        private string GetValidComport(string com)
        {
            return ComPortTextOptions.Contains(com) ? com : string.Empty;
        }

        /// <summary>
        /// Raises both names because ComPortText is derived from ComPort.
        /// </summary>
        private static void OnComPortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisControl = (ComPortSelector) d;
            thisControl.OnPropertyChanged("ComPort");
            thisControl.OnPropertyChanged("ComPortText");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
