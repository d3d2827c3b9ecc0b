/*
 * Maps one test record to a LINQ to SQL table with a database-generated identity key, the owning
 * user's id, a date and a finished flag. User is held only in memory, with no column or
 * association, so it must be assigned before UnFinishShow or FinishShow is read. Both put the
 * user's name and the date into localized templates.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Melleto.TiZhi.Language;
using Microsoft.Phone.Data.Linq.Mapping;

namespace Melleto.TiZhi.Models
{
    /// <summary>
    /// Both indexes are non-unique, so one user may have many tests and many rows can share a
    /// Finish value.
    /// </summary>
    [Table]
    [Index(Columns="UserId", IsUnique = false, Name = "Test_User")]
    [Index(Columns = "Finish", IsUnique = false, Name = "Test_Finish")]
    public class TestModel : TiZhiModelBase
    {
        private int _id;
        private int _userId;
        private UserModel _user;
        private DateTime _date;
        private bool _finish;

        /// <summary>
        /// AutoSync.OnInsert copies the generated identity back into Id after the row is inserted,
        /// so Id stays 0 before then.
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
        public int UserId
        {
            get { return _userId; }
            set
            {
                NotifyPropertyChanging("UserId");
                _userId = value;
                NotifyPropertyChanged("UserId");
            }
        }

        public UserModel User
        {
            get { return _user; }
            set
            {
                NotifyPropertyChanging("User");
                _user = value;
                NotifyPropertyChanged("User");
            }
        }

        [Column]
        public DateTime Date
        {
            get { return _date; }
            set
            {
                NotifyPropertyChanging("Date");
                _date = value;
                NotifyPropertyChanged("Date");
            }
        }

        [Column]
        public bool Finish
        {
            get { return _finish; }
            set
            {
                NotifyPropertyChanging("Finish");
                _finish = value;
                NotifyPropertyChanged("Finish");
            }
        }

        public string UnFinishShow
        {
            // The user's name is format argument 0 and the date, as 24-hour yyyy-MM-dd HH:mm, is
            // argument 1. A null User throws here.
            get { return string.Format(LangResource.UnFinishTest, User.Name, Date.ToString("yyyy-MM-dd HH:mm")); }
        }

        public string FinishShow
        {
            get { return string.Format(LangResource.FinishTest, User.Name, Date.ToString("yyyy-MM-dd HH:mm")); }
        }
    }
}
