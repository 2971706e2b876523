/*
 * Stores one achievement's id, state and numeric progress, and raises PropertyChanged when a
 * setter actually changes a value. Id and State notify on any inequality, while Value ignores
 * differences within PlayerData.Tolerance.
 */
using System;
using System.ComponentModel;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using JetBrains.Annotations;

namespace Game.Scripts.Data.GAchievement
{
    public class PlayerAchievementData : INotifyPropertyChanged
    {
        private int _id;
        private Controllers.GAchievement.AchievementState _state;
        private double _value;

        public int Id
        {
            get => _id;
            set
            {
                var old = _id;
                _id = value;
                if (old != value)
                {
                    // A null property name is the INotifyPropertyChanged convention for all
                    // properties changed.
                    OnPropertyChanged(null);
                }
            }
        }

        public Controllers.GAchievement.AchievementState State
        {
            get => _state;
            set
            {
                var old = _state;
                _state = value;
                if (old != value)
                {
                    OnPropertyChanged(null);
                }
            }
        }

        public double Value
        {
            get => _value;
            set
            {
                var old = _value;
                _value = value;
                // A change no larger than the tolerance is still stored, but raises no event.
                if (Math.Abs(old - value) > PlayerData.Tolerance)
                {
                    OnPropertyChanged(null);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // Copying the delegate first keeps a handler removed between the check and the call
            // from causing a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
