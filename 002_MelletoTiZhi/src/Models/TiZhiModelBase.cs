/*
 * Raises PropertyChanging and PropertyChanged notifications for derived models, which data binding
 * and LINQ to SQL change tracking can listen to.
 */
using System.ComponentModel;

namespace Melleto.TiZhi.Models
{
    public class TiZhiModelBase : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised, so setters can run on objects that nothing
            // observes.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        protected void NotifyPropertyChanging(string propertyName)
        {
            if (null != PropertyChanging)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }

}
