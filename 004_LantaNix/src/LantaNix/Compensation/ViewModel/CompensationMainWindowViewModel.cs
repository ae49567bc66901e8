/*
 * Holds the compensation window's inputs: a system name, a length in millimetres, a temperature
 * difference and two flags. It exposes them to data binding through PropertyChanged and to
 * calculation code through IUserInput. Setting the length or the temperature recomputes
 * ApplyBtnEnabled from CanApply, so Apply stays disabled while either value is empty or zero. The
 * length is also offered in feet through InternalUnitDefinedLength. The list of systems is read
 * once from ThermalExpansionSQLData when the view model is built.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using LantaNix.Compensation.Data;
using LantaNix.Utilities;

namespace LantaNix.Compensation.ViewModel
{
    public class CompensationMainWindowViewModel : INotifyPropertyChanged, IUserInput
    {
        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so repeated identical
        /// CanApply results while typing cause no extra UI updates.
        /// </summary>
        public bool ApplyBtnEnabled
        {
            get => applyBtnEnabled;
            set
            {
                if (applyBtnEnabled != value)
                {
                    applyBtnEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SystemName
        {
            get => _systemName;
            set
            {
                _systemName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null stands for an empty input box. Each set re-evaluates ApplyBtnEnabled before
        /// notifying; clearing the box or typing 0 disables Apply.
        /// </summary>
        public double? UserDefinedLength
        {
            get => _userDefinedLength;
            set
            {
                _userDefinedLength = value;
                ApplyBtnEnabled = CanApply();
                InternalUnitDefinedLength = LantaNix.Utilities.UnitConversionUtils.Convert(
                    value.HasValue ? value.Value : 0d,
                    BelvodorUnit.Millimeters,
                    BelvodorUnit.Feet);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Any nonzero value counts as valid, negative ones included; null or 0 disables Apply.
        /// </summary>
        public double? UserDefinedDeltaTemperature
        {
            get => _userDefinedDeltaTemperature;
            set
            {
                _userDefinedDeltaTemperature = value;
                ApplyBtnEnabled = CanApply();
                OnPropertyChanged();
            }
        }

        public bool IsFixingPoint
        {
            get => _isFixingPoint;
            set { _isFixingPoint = value; OnPropertyChanged(); }
        }

        public bool IsDimension
        {
            get => _isDimension;
            set { _isDimension = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// The getter reads the nullable length with .Value, so reading it while the length is null
        /// throws InvalidOperationException.
        /// </summary>
        public double InternalUnitDefinedLength
        {
            get
            {
                // Converts the user length from millimetres to feet, the unit it is compared with.
                return LantaNix.Utilities.UnitConversionUtils.Convert(_userDefinedLength.Value, BelvodorUnit.Millimeters, BelvodorUnit.Feet);
            }

            set
            {
                LantaNix.Utilities.UnitConversionUtils.Convert(_userDefinedLength ?? 0d, BelvodorUnit.Millimeters, BelvodorUnit.Feet);
            }
        }


        /// <summary>
        /// Calculation code gets non-nullable values here. These getters throw while the field is
        /// null. These setters write the field directly, raising no PropertyChanged and leaving
        /// ApplyBtnEnabled as it was.
        /// </summary>
        double IUserInput.UserDefinedLength
        {
            get => _userDefinedLength.Value;
            set => _userDefinedLength = value;
        }

        double IUserInput.UserDefinedDeltaTemperature
        {
            get => _userDefinedDeltaTemperature.Value;
            set => _userDefinedDeltaTemperature = value;
        }

        /// <summary>
        /// The field initializer runs before the constructor; the list is filled once and is never
        /// refreshed or notified.
        /// </summary>
        public List<string> Systems { get; } = ThermalExpansionSQLData.GetSystems().ToList();

        /// <summary>
        /// The nonzero defaults make the constructor's CanApply return true, so Apply starts
        /// enabled: 12 and 55 both pass the null and zero checks.
        /// </summary>
        private double? _userDefinedLength = 12;
        private double? _userDefinedDeltaTemperature = 55;
        private string _systemName;
        private bool _isFixingPoint;
        private bool _isDimension;

        /// <summary>
        /// Needed because the defaults go straight into the fields and never pass through the
        /// setters that update ApplyBtnEnabled.
        /// </summary>
        public CompensationMainWindowViewModel()
        {
            ApplyBtnEnabled = CanApply();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// True only when both values are present and nonzero; for example, length 12 with delta 0
        /// gives false.
        /// </summary>
        private bool CanApply()
        {
            return _userDefinedDeltaTemperature is not null &&
                   _userDefinedLength is not null &&
                   _userDefinedDeltaTemperature.Value != 0d && _userDefinedLength.Value != 0d;

        }

        private bool applyBtnEnabled;

    }
}
