namespace Melleto.CcfClient.Model
{
    /// <summary>
    /// Holds one forum row of a board's list; every setter raises PropertyChanging before storing the
    /// value and PropertyChanged after.
    /// </summary>
    public class ForumModel : ModelBase
    {
        private string _id;
        private string _name;
        private string _category;
        private int _type;

        /// <summary>
        /// Id is kept as a string because it is cut out of the forum link's href.
        /// </summary>
        public string Id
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

        /// <summary>
        /// The category heading the forum is listed under.
        /// </summary>
        public string Category
        {
            get { return _category; }
            set
            {
                NotifyPropertyChanging("Category");
                _category = value;
                NotifyPropertyChanged("Category");
            }
        }

        /// <summary>
        /// The board: 0 for bbs/, 1 for live/.
        /// </summary>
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
    }
}
