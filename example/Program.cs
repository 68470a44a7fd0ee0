// Does SharePoint's part for one page request: makes the part from stored property values, puts it
// on a page, lets it set itself up and shows what it made.
// Usage: mono AERSSTickerExample.exe "query string" [Property=Value ...]
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using AERSSTickerWebpart;
using Microsoft.SharePoint.WebControls;

namespace AERSSTickerExample {
   class ExamplePage : Page {
      public AERSSTicker Part;

      protected override void OnInit(EventArgs e) {
         base.OnInit(e);
         Controls.Add(new HtmlForm());
      }

      protected override void OnLoad(EventArgs e) {
         base.OnLoad(e);
         // Under Mono the part can't sit in the control tree (OnPreRender needs WebPartManager, and
         // WebPart's own frame throws), so it is attached with part.Page; FindControl makes it
         // create its child controls, as the page lifecycle would.
         Part.Page = this;
         Part.FindControl("x");
      }
   }

   static class Program {
      static void Main(string[] args) {
         AppDomain d = AppDomain.CurrentDomain;
         d.SetData(".appPath", d.BaseDirectory);
         d.SetData(".appVPath", "/");
         d.SetData(".hostingVirtualPath", "/");
         d.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));

         // Stored properties are applied by name through each property's TypeConverter.
         AERSSTicker part = new AERSSTicker();
         PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(part);
         for (int i = 1; i < args.Length; i++) {
            int ipos = args[i].IndexOf('=');
            PropertyDescriptor property = properties[args[i].Substring(0, ipos)];
            property.SetValue(part, property.Converter.ConvertFromInvariantString(args[i].Substring(ipos + 1)));
         }

         StringWriter response = new StringWriter();
         string query = args.Length > 0 ? args[0] : "";
         HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Pages/Default.aspx", query), new HttpResponse(response));
         HttpContext.Current = context;
         new ExamplePage { Part = part }.ProcessRequest(context);

         Console.WriteLine("CSS class: " + part.CssClass);
         Console.WriteLine("Child controls:");
         HtmlTextWriter writer = new HtmlTextWriter(Console.Out);
         foreach (Control control in part.Controls) {
            control.RenderControl(writer);
         }
         writer.Flush();
         Console.WriteLine();
         Console.WriteLine("Style sheets:");
         foreach (string url in context.Items[typeof(CssRegistration)] as List<string> ?? new List<string>()) {
            Console.WriteLine(url);
         }
         Console.WriteLine("Page:");
         Console.WriteLine(response);
      }
   }
}
