/*
 * Maps one answer in a test to a LINQ to SQL table row that links a test Id and a question Id to a
 * point value. The two non-unique indexes support lookups by test and by question. Each setter
 * raises a changing notification before the write and a changed notification after it, which is
 * the order LINQ to SQL change tracking relies on.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Microsoft.Phone.Data.Linq;
using Microsoft.Phone.Data.Linq.Mapping;

namespace Melleto.TiZhi.Models
{
    [Table]
    [Index(Columns = "TestId", IsUnique = false, Name = "Pick_Test")]
    [Index(Columns = "AskId", IsUnique = false, Name = "Pick_Ask")]
    public class PickModel : TiZhiModelBase
    {
        // Define ID: private field, public property and database column.
        private int _id;
        /// <summary>
        /// The database assigns Id on insert, and AutoSync.OnInsert copies it back into the object
        /// after SubmitChanges, so Id is 0 on a new object until it is saved.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int Id
        {
            get { return _id; }
            set
            {
                // PropertyChanging must come before the field changes so the change tracker can
                // record the old value.
                NotifyPropertyChanging("Id");
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }
        // Define AskId: private field, public property and database column.
        private int _askId;
        [Column]
        public int AskId
        {
            get { return _askId; }
            set
            {
                NotifyPropertyChanging("AskId");
                _askId = value;
                NotifyPropertyChanged("AskId");
            }
        }

        // Define TestId: private field, public property and database column.
        private int _testId;
        /// <summary>
        /// TestId is a plain int column with no association mapping, so no link to the test row is
        /// loaded with it.
        /// </summary>
        [Column]
        public int TestId
        {
            get { return _testId; }
            set
            {
                NotifyPropertyChanging("TestId");
                _testId = value;
                NotifyPropertyChanged("TestId");
            }
        }

        // Define Point: private field, public property and database column.       
        private int _point;
        [Column]
        public int Point
        {
            get { return _point; }
            set
            {
                NotifyPropertyChanging("Point");
                _point = value;
                NotifyPropertyChanged("Point");
            }
        }
    }
}
