namespace Melleto.CcfClient.Model
{
    /// <summary>
    /// Holds one thread row; every setter raises PropertyChanging before storing the value and
    /// PropertyChanged after.
    /// </summary>
    public class ThreadModel : ModelBase
    {
        #region Id

        private int _type;
        /// <summary>
        /// Id is kept as a string because it is cut out of a link's href text rather than parsed as
        /// a number.
        /// </summary>
        private string _id;
        
        /// <summary>
        /// Gets or sets the Id property.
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

        /// <summary>
        /// Gets or sets the Type property.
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

        #endregion

        #region Name

        private string _name;

        /// <summary>
        /// Gets or sets the Name property.
        /// </summary>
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

        #endregion

        #region Multi

        /// <summary>
        /// Multi holds the page number from the last page link of the row, as text, and stays null
        /// when the row has no span.
        /// </summary>
        private string _multi;

        /// <summary>
        /// Gets or sets the Multi property.
        /// </summary>
        public string Multi
        {
            get { return _multi; }
            set
            {
                NotifyPropertyChanging("Multi");
                _multi = value;
                NotifyPropertyChanged("Multi");
            }
        }

        #endregion

        #region Author

        /// <summary>
        /// Author is HTML-decoded and trimmed text from the row's following "windowbg" div.
        /// </summary>
        private string _author;

        /// <summary>
        /// Gets or sets the Author property.
        /// </summary>
        public string Author
        {
            get { return _author; }
            set
            {
                NotifyPropertyChanging("Author");
                _author = value;
                NotifyPropertyChanged("Author");
            }
        }
        #endregion
    }
}
