/*
 * Maps a user to a LINQ to SQL table with three columns: an identity Id, a Name and an integer
 * Gender. Each setter calls NotifyPropertyChanging before the write and NotifyPropertyChanged
 * after it.
 */
using System.Data.Linq.Mapping;
using System.Data.Linq;

namespace Melleto.TiZhi.Models
{
    [Table]
    public class UserModel : TiZhiModelBase
    {
        private int _id;
        private string _name;
        private int _gender;

        /// <summary>
        /// The database assigns Id on insert and AutoSync writes it back to the object, so a new
        /// user has Id 0 until SubmitChanges runs.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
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

        [Column]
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

        [Column]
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
