/*
 * Holds two integers, Ask and Type, and a Reverse flag, with no Table or Column attributes. As in
 * the other models, each setter wraps the field write between NotifyPropertyChanging and
 * NotifyPropertyChanged calls that name the property.
 */
using System;
using System.Data.Linq.Mapping;
namespace Melleto.TiZhi.Models
{
    public class AskLinkModel : TiZhiModelBase
    {
        private int _ask;
        private int _type;
        private bool _reverse;

        public int Ask
        {
            get { return _ask; }
            set
            {
                NotifyPropertyChanging("Ask");
                _ask = value;
                NotifyPropertyChanged("Ask");
            }
        }

        public int Type
        {
            get { return _type; }
            set
            {
                NotifyPropertyChanging("Type");
                _type = value;
                NotifyPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Reverse stays false until it is set explicitly.
        /// </summary>
        public bool Reverse
        {
            get { return _reverse; }
            set
            {
                NotifyPropertyChanging("Reverse");
                _reverse = value;
                NotifyPropertyChanged("Reverse");
            }
        }
    }
}
