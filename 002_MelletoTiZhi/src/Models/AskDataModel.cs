/*
 * Holds an integer id, a text and an integer gender as a plain object. Unlike UserModel and
 * TestModel, it has no Table or Column attributes, so TiZhiDataContext maps no table for it.
 */
using System.Data.Linq.Mapping;
namespace Melleto.TiZhi.Models
{
    public class AskDataModel : TiZhiModelBase
    {
        private int _id;
        private string _text;
        private int _gender;

        public int Id
        {
            get { return _id; }
            set
            {
                // Each setter calls NotifyPropertyChanging with the property name before storing
                // the value and NotifyPropertyChanged after it.
                NotifyPropertyChanging("Id");
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                NotifyPropertyChanging("Text");
                _text = value;
                NotifyPropertyChanged("Text");
            }
        }

        public int Gender
        {
            get { return _gender; }
            set
            {
                NotifyPropertyChanging("Gender");
                _gender = value;
                NotifyPropertyChanged("Gender");
            }
        }
    }
}
