namespace lorreVik.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("lorreVik.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap _1316161686_001_05 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_1316161686_001_05"))); }
        }
        
        internal static System.Drawing.Bitmap _1316161702_001_06 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_1316161702_001_06"))); }
        }
        
        internal static System.Drawing.Bitmap del {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("del"))); }
        }
        
        internal static System.Drawing.Bitmap _1337325443_bullet_add {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("_1337325443_bullet_add"))); }
        }
    }
}
