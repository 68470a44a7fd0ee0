// Plain stand-in for Microsoft SharePoint, which can't be had here: only the members that
// AERSSTicker calls, so that the part builds and runs outside a SharePoint farm.
using System;
using System.Collections.Generic;
using System.Web;

namespace Microsoft.SharePoint.Administration {
   public class SPFarm {
      static SPFarm local = new SPFarm();

      public static SPFarm Local {
         get {
            return local;
         }
      }

      // A test may set 14 or 15 to play an older farm.
      public Version BuildVersion { get; set; } = new Version(16, 0, 0, 0);
   }
}

namespace Microsoft.SharePoint {
   public class SPContext {
      public static SPContext Current {
         get {
            return new SPContext();
         }
      }

      public SPWeb Web {
         get {
            return new SPWeb();
         }
      }
   }

   public class SPWeb {
      // The site URL of the current request: its scheme, host and port, then the application path.
      public string Url {
         get {
            return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/');
         }
      }
   }
}

namespace Microsoft.SharePoint.WebControls {
   public class CssRegistration {
      // Records each style sheet URL for the current request in HttpContext.Items[typeof(CssRegistration)].
      public static void Register(string url) {
         List<string> urls = HttpContext.Current.Items[typeof(CssRegistration)] as List<string>;
         if (urls == null) {
            urls = new List<string>();
            HttpContext.Current.Items[typeof(CssRegistration)] = urls;
         }
         urls.Add(url);
      }
   }
}
