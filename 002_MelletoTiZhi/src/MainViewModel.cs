/*
 * Runs a questionnaire: it keeps lists of finished and unfinished tests read from the database,
 * starts a new test or resumes a saved one, and steps through the questions that match the user's
 * gender. Each answer is stored at once as a pick. When the questions run out, the test is marked
 * finished and both lists are reloaded. Results are per-type percentages built from the picks,
 * which choose a main type and a text of added types. StartTest or StartOld must run before
 * AskNext, AddPick or the parameterless ViewResult, because those read the current test and
 * question.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Melleto.TiZhi.Models;
using Melleto.TiZhi.Language;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melleto.TiZhi
{
	public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by StartTest or StartOld. Null until then.
        /// </summary>
        private UserModel currentUser=null;
        private TestModel currentTest=null;
        private TiZhiDataContext db;
        /// <summary>
        /// Position in askList of the current question. -1 means no question has been shown yet, so
        /// the next AskNext moves to index 0.
        /// </summary>
        private int askIndex;
        /// <summary>
        /// Questions whose Gender is 0 or equals the current user's gender, in App.AskData order.
        /// </summary>
        private List<AskDataModel> askList;
        public MainViewModel()
        {
            addonType = string.Empty;
            db = new TiZhiDataContext(TiZhiDataContext.DbConnectionString);
            askIndex = -1;
            this.LoadUnFinishTest();
            this.LoadFinishTest();
            // AllType joins every type name with a full-width comma, and no comma goes before the
            // first name; for names A, B, C it gives "A，B，C".
            StringBuilder all = new StringBuilder();
            string split = string.Empty;
            foreach (var item in App.AskType)
            {
                all.Append(split);
                all.Append(item.Name);
                split = "，";
            }
            this.AllType = all.ToString();
        }

        /// <summary>
        /// Joins tests to their users, keeps only finished ones, newest Id first, and replaces
        /// FinishTest with a new collection so the change notification fires. When nothing matches,
        /// the collection is empty rather than null.
        /// </summary>
        private void LoadFinishTest()
        {
            var test = from t in db.Tests
                       from u in db.Users
                       where u.Id == t.UserId
                       && t.Finish == true
                       orderby t.Id descending
                       select new { Id = t.Id, User = u, Date = t.Date };
            if (test.Count() > 0)
            {
                var result = from t in test.ToList()
                             select new TestModel { Id = t.Id, User = t.User, Date = t.Date };
                this.FinishTest = new ObservableCollection<TestModel>(result);
            }
            else
            {
                this.FinishTest = new ObservableCollection<TestModel>();
            }
        }

        private void LoadUnFinishTest()
        {
            var test = from t in db.Tests
                       from u in db.Users
                       where u.Id == t.UserId
                       && t.Finish == false
                       orderby t.Id descending
                       select new { Id = t.Id, User = u, Date = t.Date };
            if (test.Count() > 0)
            {
                var result = from t in test.ToList()
                             select new TestModel { Id = t.Id, User = t.User, Date = t.Date };
                this.UnfinishTest = new ObservableCollection<TestModel>(result);
            }
            else
            {
                this.UnfinishTest = new ObservableCollection<TestModel>();
            }
        }

        public void StartOld(int test)
        {
            // A resumed test keeps its user and gender, so the question list is filtered just as
            // it was when the test began.
            this.currentTest = db.Tests.Where(t => t.Id == test).FirstOrDefault();
            this.currentUser = db.Users.Where(u => u.Id == this.currentTest.UserId).FirstOrDefault();

            askList = (from a in App.AskData
                       where a.Gender == 0 || a.Gender == this.currentUser.Gender
                       select a).ToList();
            var lastPick = db.Picks.Where(p => p.TestId == test).OrderByDescending(p => p.Id).FirstOrDefault();
            var list = from n in askList
                       let i = askList.IndexOf(n)
                       select new { Index = i, Value = n };
            // Resume just after the last saved answer. The index is set to that question so the
            // AskNext call moves one past it; a test with no saved answer yet starts at the first
            // question.
            askIndex = lastPick == null ? -1 : list.Where(v => v.Value.Id == lastPick.AskId).FirstOrDefault().Index;
            AskNext();
        }

        /// <summary>
        /// Stores one answer for the current question of the current test and submits it straight
        /// away, so answers survive until the test is resumed. AskNext must have set currentAsk
        /// first.
        /// </summary>
        public void AddPick(int point)
        {
            PickModel pick = new PickModel
            {
                AskId = this.currentAsk.Id,
                TestId = this.currentTest.Id,
                Point = point
            };
            db.Picks.InsertOnSubmit(pick);
            db.SubmitChanges();
        }

        private ObservableCollection<TestModel> unfinishTest;
        public ObservableCollection<TestModel> UnfinishTest
        {
            get
            {
                return this.unfinishTest;
            }
            set
            {
                this.unfinishTest = value;
                this.NotifyPropertyChanged("UnfinishTest");
            }
        }
        private AskTypeModel mainType;
        public AskTypeModel MainType
        {
            get { return mainType; }
            set { mainType = value; this.NotifyPropertyChanged("MainType"); }
        }
        private string addonType;
        public string AddonType
        {
            get { return addonType; }
            set { addonType = value; this.NotifyPropertyChanged("AddonType"); }
        }

        private string allType;
        public string AllType
        {
            get { return allType; }
            set
            {
                allType = value;
                this.NotifyPropertyChanged("AllType");
            }
        }
        private ObservableCollection<TestModel> finishTest;
        public ObservableCollection<TestModel> FinishTest
        {
            get
            {
                return this.finishTest;
            }
            set
            {
                this.finishTest = value;
                this.NotifyPropertyChanged("FinishTest");
            }
        }
        private AskDataModel currentAsk;
        public AskDataModel CurrentAsk
        {
            get { return this.currentAsk; }
            set
            {
                this.currentAsk = value;
                this.NotifyPropertyChanged("CurrentAsk");
            }
        }
        public void ViewResult()
        {
            this.ViewResult(this.currentTest.Id);
        }
        /// <summary>
        /// Scores a test by type. A reversed question counts as 6 minus the pick, so a pick of 2
        /// scores 4. Points and answer counts are summed for each type id.
        /// </summary>
        public void ViewResult(int test)
        {
            this.MainType = null;
            this.AddonType = string.Empty;
            Dictionary<int, int> point = new Dictionary<int, int>();
            Dictionary<int, int> number = new Dictionary<int, int>();
            var link = from l in App.AskLink from t in App.AskType where l.Type == t.Id select new { l, t };
            var asks = from a in link select new { Ask = a.l.Ask, Reverse = a.l.Reverse, TypeId = a.t.Id };
            var pick = db.Picks.Where(p => p.TestId == test).ToList();
            var query = from a in asks
                        from p in pick
                        where a.Ask == p.AskId
                        orderby a.TypeId
                        select new { Point = a.Reverse ? 6 - p.Point : p.Point, a.TypeId };
            foreach (var item in query.ToList())
            {
                if (point.Keys.Contains(item.TypeId))
                {
                    point[item.TypeId] += item.Point;
                    number[item.TypeId]++;
                }
                else
                {
                    point.Add(item.TypeId, item.Point);
                    number.Add(item.TypeId, 1);
                }
            }
            List<AskTypeModel> addonType = new List<AskTypeModel>();
            foreach (var item in point)
            {
                var type = App.AskType.Where(t => t.Id == item.Key).FirstOrDefault();
                // Maps a type's total onto a percentage, with the cast cutting off the fraction.
                // For three answers scoring 4, 5 and 3, the total is 12, and (12 − 3) / (3 × 4) ×
                // 100 gives 75. With picks from 1 to 5 the result lies between 0 and 100.
                int percent = (int)((item.Value - number[item.Key]) / ((number[item.Key] * 4) * 1.0f) * 100);
                // A non-good type at 40 or more becomes the main type if there is none yet, or if
                // the current main type is good. Otherwise it is added to the added types. Which
                // one wins therefore depends on the order the dictionary is walked.
                if (percent >= 40 && type.Good == false)
                {
                    if (this.MainType == null||this.MainType.Good==true )
                    { this.MainType = type; }
                    else
                    {
                        addonType.Add(type);
                    }
                }
                // A good type takes the main place only at 60 or more, and only if no type has
                // claimed it yet.
                if (percent >= 60 && type.Good == true && this.MainType == null)
                {
                    this.MainType = type;
                }
                // Non-good types from 30 to 39 are only ever added types.
                if (percent >= 30 && percent < 40 && type.Good == false)
                {
                    addonType.Add(type);
                }

            }
            StringBuilder sb = new StringBuilder();
            // With no added types AddonType stays empty; otherwise it reads as a bracketed tip
            // followed by the type names, separated by commas.
            if (addonType.Count > 0)
            {
                sb.Append("（");
                sb.Append(LangResource.addTypeTip);
                sb.Append(" ");
                string split = string.Empty;
                foreach (AskTypeModel item in addonType)
                {
                    sb.Append(split);
                    sb.Append(item.Name);
                    split = "，";
                }
                sb.Append("）");
            }
            this.AddonType = sb.ToString();
        }

        /// <summary>
        /// Reuses a user with the same name and gender, or creates one. The user is submitted
        /// before the test is built so that the test can take the user's Id. No question is shown
        /// yet; the caller's first AskNext moves to index 0.
        /// </summary>
        public void StartTest(string user, int gender)
        {
            this.currentUser = db.Users.Where(u => u.Name == user && u.Gender == gender).FirstOrDefault();
            if (this.currentUser == null)
            {
                this.currentUser = new UserModel { Name = user, Gender = gender };
                db.Users.InsertOnSubmit(this.currentUser);
                db.SubmitChanges();
            }
            this.currentTest = new TestModel { UserId = this.currentUser.Id, Date = DateTime.Now, Finish = false };
            db.Tests.InsertOnSubmit(this.currentTest);
            db.SubmitChanges();
            askList = (from a in App.AskData
                       where a.Gender == 0 || a.Gender == gender
                       select a).ToList();
            askIndex = -1;
        }
        /// <summary>
        /// Returns true once the questions are used up. In that case CurrentAsk is left on the last
        /// question.
        /// </summary>
        public bool AskNext()
        {
            bool isEnd = false;
            // Pairs each question with its position in askList so the question at askIndex can be
            // picked out.
            var list = from n in askList
                       let i = askList.IndexOf(n)
                       select new { Index = i, Value = n };
            askIndex++;
            if (askIndex < list.Count())
            {
                this.CurrentAsk = list.Where(v => v.Index == askIndex).FirstOrDefault().Value;
            }
            else
            {
                // The test row is read again from the context and flagged finished. Reloading both
                // lists then moves the test from UnfinishTest to FinishTest.
                var test = db.Tests.Where(t => t.Id == this.currentTest.Id).FirstOrDefault();
                test.Finish = true;
                db.SubmitChanges();
                this.LoadUnFinishTest();
                this.LoadFinishTest();
                isEnd = true;
            }
            return isEnd;
        }
        public bool IsDataLoaded
        {
            get;
            private set;
        }
        /// <summary>
        /// Only sets the flag; the lists are already loaded by the constructor.
        /// </summary>
        public void LoadData()
        {
            this.IsDataLoaded = true;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }

}
