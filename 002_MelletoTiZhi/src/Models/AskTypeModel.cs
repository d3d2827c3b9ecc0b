/*
 * Holds one entry with an integer id, a name, two texts labelled feature and health, and a Good
 * flag. It has no mapping attributes, so it is not stored through TiZhiDataContext. Every setter
 * brackets the field write with NotifyPropertyChanging and NotifyPropertyChanged, passing the
 * property name as a literal string.
 */
using System.Data.Linq.Mapping;
namespace Melleto.TiZhi.Models
{
    public class AskTypeModel : TiZhiModelBase
    {
        private int _id;
        private string _name;
        private string _feature;
        private string _health;
        private bool _good;

        public int Id
        {
            get { return _id; }
            set
            {
                NotifyPropertyChanging("Id");
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                NotifyPropertyChanging("Name");
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string Feature
        {
            get { return _feature; }
            set
            {
                NotifyPropertyChanging("Feature");
                _feature = value;
                NotifyPropertyChanged("Feature");
            }
        }

        public string Health
        {
            get { return _health; }
            set
            {
                NotifyPropertyChanging("Health");
                _health = value;
                NotifyPropertyChanged("Health");
            }
        }

        /// <summary>
        /// Good defaults to false until set. Like every setter here, this one notifies even when
        /// the new value equals the old one, since it never compares them.
        /// </summary>
        public bool Good
        {
            get { return _good; }
            set
            {
                NotifyPropertyChanging("Good");
                _good = value;
                NotifyPropertyChanged("Good");
            }
        }
    }
}
