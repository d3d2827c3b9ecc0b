using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Melleto.TiZhi.Language
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    public class LangResource
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal LangResource()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("Melleto.TiZhi.Language.LangResource", typeof(LangResource).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string aboutText
        {
            get
            {
                return ResourceManager.GetString("aboutText", resourceCulture);
            }
        }

        public static string aboutText2
        {
            get
            {
                return ResourceManager.GetString("aboutText2", resourceCulture);
            }
        }

        public static string aboutText3
        {
            get
            {
                return ResourceManager.GetString("aboutText3", resourceCulture);
            }
        }

        public static string addTypeTip
        {
            get
            {
                return ResourceManager.GetString("addTypeTip", resourceCulture);
            }
        }

        public static string AppTitle
        {
            get
            {
                return ResourceManager.GetString("AppTitle", resourceCulture);
            }
        }

        public static string btnClick1
        {
            get
            {
                return ResourceManager.GetString("btnClick1", resourceCulture);
            }
        }

        public static string btnClick2
        {
            get
            {
                return ResourceManager.GetString("btnClick2", resourceCulture);
            }
        }

        public static string btnClick3
        {
            get
            {
                return ResourceManager.GetString("btnClick3", resourceCulture);
            }
        }

        public static string btnClick4
        {
            get
            {
                return ResourceManager.GetString("btnClick4", resourceCulture);
            }
        }

        public static string btnClick5
        {
            get
            {
                return ResourceManager.GetString("btnClick5", resourceCulture);
            }
        }

        public static string btnFeature
        {
            get
            {
                return ResourceManager.GetString("btnFeature", resourceCulture);
            }
        }

        public static string btnHealth
        {
            get
            {
                return ResourceManager.GetString("btnHealth", resourceCulture);
            }
        }

        public static string btnStartNew
        {
            get
            {
                return ResourceManager.GetString("btnStartNew", resourceCulture);
            }
        }

        public static string BtStart
        {
            get
            {
                return ResourceManager.GetString("BtStart", resourceCulture);
            }
        }

        public static string CbFemale
        {
            get
            {
                return ResourceManager.GetString("CbFemale", resourceCulture);
            }
        }

        public static string CbMale
        {
            get
            {
                return ResourceManager.GetString("CbMale", resourceCulture);
            }
        }

        public static string Finish
        {
            get
            {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }

        public static string FinishTest
        {
            get
            {
                return ResourceManager.GetString("FinishTest", resourceCulture);
            }
        }

        public static string LbGender
        {
            get
            {
                return ResourceManager.GetString("LbGender", resourceCulture);
            }
        }

        public static string LbName
        {
            get
            {
                return ResourceManager.GetString("LbName", resourceCulture);
            }
        }

        public static string PivotAbout
        {
            get
            {
                return ResourceManager.GetString("PivotAbout", resourceCulture);
            }
        }

        public static string PivotHistory
        {
            get
            {
                return ResourceManager.GetString("PivotHistory", resourceCulture);
            }
        }

        public static string PivotTest
        {
            get
            {
                return ResourceManager.GetString("PivotTest", resourceCulture);
            }
        }

        public static string tipFeature
        {
            get
            {
                return ResourceManager.GetString("tipFeature", resourceCulture);
            }
        }

        public static string tipHealth
        {
            get
            {
                return ResourceManager.GetString("tipHealth", resourceCulture);
            }
        }

        public static string UnFinish
        {
            get
            {
                return ResourceManager.GetString("UnFinish", resourceCulture);
            }
        }

        public static string UnFinishTest
        {
            get
            {
                return ResourceManager.GetString("UnFinishTest", resourceCulture);
            }
        }

        public static string yourType
        {
            get
            {
                return ResourceManager.GetString("yourType", resourceCulture);
            }
        }
    }
}
