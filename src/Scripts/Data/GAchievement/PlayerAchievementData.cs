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
                if (_id != value)
                {
                    OnPropertyChanged(null);
                }
                _id = value;
            }
        }

        public Controllers.GAchievement.AchievementState State
        {
            get => _state;
            set
            {
                if (_state != value)
                {
                    OnPropertyChanged(null);
                }
                _state = value;
            }
        }

        public double Value
        {
            get => _value;
            set
            {
                if (Math.Abs(_value - value) > PlayerData.Tolerance)
                {
                    OnPropertyChanged(null);
                }
                _value = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
