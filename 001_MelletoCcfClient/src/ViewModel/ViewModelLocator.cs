/*
 * Keeps one shared instance of each of six view models in static fields, so every locator and
 * every binding sees the same objects. Constructing a locator creates all six if they are missing.
 * Each static getter builds its instance again after a Clear call has nulled it. Instance
 * properties just forward to the static ones so XAML can bind through a locator resource. Clear
 * methods call Cleanup and null the field; Cleanup clears all six in a fixed order.
 */
using System;

namespace Melleto.CcfClient.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        #region Main

        /// <summary>
        /// Static, so these are shared by every locator instance and by code that calls the static
        /// getters directly.
        /// </summary>
        private static MainViewModel _main;
        private static SearchViewModel _search;
        private static FavoriteViewModel _favorite;

        /// <summary>
        /// Each Create call is null-guarded, so a second locator reuses the existing instances.
        /// LoginViewModel's constructor, which calls IsLogin, runs here on first use.
        /// </summary>
        public ViewModelLocator()
        {
            CreateMain();
            CreateLogin();
            CreateForum();
            CreateThread();

            CreateSearch();
            CreateFavorite();
        }

        private static void CreateFavorite()
        {
            if (_favorite == null)
            {
                _favorite = new FavoriteViewModel();
            }
        }

        private static void CreateSearch()
        {
            if (_search == null)
            {
                _search = new SearchViewModel();
            }
        }

        /// <summary>
        /// Lazily rebuilds the instance when a Clear call has set the field to null.
        /// </summary>
        public static SearchViewModel SearchStatic
        {
            get
            {
                if (_search == null)
                {
                    CreateSearch();
                }

                return _search;
            }
        }

        /// <summary>
        /// After ClearFavorite, the next read builds a fresh model with Type 0, page 1 and an empty
        /// list.
        /// </summary>
        public static FavoriteViewModel FavoriteStatic
        {
            get
            {
                if (_favorite == null)
                {
                    CreateFavorite();
                }

                return _favorite;
            }
        }


        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public static MainViewModel MainStatic
        {
            get
            {
                if (_main == null)
                {
                    CreateMain();
                }

                return _main;
            }
        }

        #endregion

        #region Login

        private static LoginViewModel _login;

        /// <summary>
        /// Gets the Login property.
        /// </summary>
        public static LoginViewModel LoginStatic
        {
            get
            {
                if (_login == null)
                {
                    CreateLogin();
                }

                return _login;
            }
        }

        #endregion

        #region Forum

        private static ForumViewModel _forum;

        /// <summary>
        /// Gets the Forum property.
        /// </summary>
        public static ForumViewModel ForumStatic
        {
            get
            {
                if (_forum == null)
                {
                    CreateForum();
                }

                return _forum;
            }
        }

        #endregion

        #region Thread
        private static ThreadViewModel _thread;

        /// <summary>
        /// Gets the Thread property.
        /// </summary>
        public static ThreadViewModel ThreadStatic
        {
            get
            {
                if (_thread == null)
                {
                    CreateThread();
                }

                return _thread;
            }
        }

        private static void CreateThread()
        {
            if (_thread == null)
            {
                _thread = new ThreadViewModel();
            }
        }

        private static void CreateForum()
        {
            if (_forum == null)
            {
                _forum = new ForumViewModel();
            }
        }

        private static void CreateLogin()
        {
            if (_login == null)
            {
                _login = new LoginViewModel();
            }
        }

        #endregion

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return MainStatic;
            }
        }

        /// <summary>
        /// Gets the Login property.
        /// </summary>
        public LoginViewModel Login
        {
            get
            {
                return LoginStatic;
            }
        }

        /// <summary>
        /// Gets the Forum property.
        /// </summary>
        public ForumViewModel Forum
        {
            get
            {
                return ForumStatic;
            }
        }


        /// <summary>
        /// Gets the Thread property.
        /// </summary>
        public ThreadViewModel Thread
        {
            get
            {
                return ThreadStatic;
            }
        }

        /// <summary>
        /// Gets the Search property.
        /// </summary>
        public SearchViewModel Search
        {
            get
            {
                return SearchStatic;
            }
        }
        /// <summary>
        /// Gets the Favorite property.
        /// </summary>
        public  FavoriteViewModel Favorite
        {
            get
            {
                return FavoriteStatic;
            }
        }

        /// <summary>
        /// Requires an existing instance: the field is used without a null check, so calling this
        /// twice with no access in between throws NullReferenceException.
        /// </summary>
        public static void ClearFavorite()
        {
            _favorite.Cleanup();
            _favorite = null;
        }


        /// <summary>
        /// Same precondition as ClearFavorite; the next MainStatic read creates a new
        /// MainViewModel.
        /// </summary>
        public static void ClearMain()
        {
            _main.Cleanup();
            _main = null;
        }

        public static void ClearSearch()
        {
            _search.Cleanup();
            _search = null;
        }

        public static void ClearLogin()
        {
            _login.Cleanup();
            _login = null;
        }

        public static void ClearForum()
        {
            _forum.Cleanup();
            _forum = null;
        }

        public static void ClearThread()
        {
            _thread.Cleanup();
            _thread = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the Main property.
        /// </summary>
        public static void CreateMain()
        {
            // The only public Create method; it does nothing while an instance exists.
            if (_main == null)
            {
                _main = new MainViewModel();
            }
        }

        /// <summary>
        /// Defensive cleanup.	
        /// </summary>
        public static void Cleanup()
        {
            // Clears in order Main, Login, Forum, Thread, Search, Favorite. Since each Clear needs
            // a live instance, a field that is already null throws here, and the models after it
            // are not cleared.
            ClearMain();
            ClearLogin();
            ClearForum();
            ClearThread();
            ClearSearch();
            ClearFavorite();
        }
    }
}
