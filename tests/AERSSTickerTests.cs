/*
 * Drives the part through one page request per case and checks what it registered and built. The
 * static constructor gives HttpRuntime an application path of "/" outside a web server. Request
 * makes a fresh HttpContext, runs an empty Page and makes the part create its children. Cases read
 * script blocks, the style sheet list in HttpContext.Items, CssClass, Controls and private fields.
 * HttpContext.Current, app settings and SPFarm.Local.BuildVersion are shared, so helpers reset or
 * restore them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Xunit;

namespace AERSSTickerWebpart.Tests {
   public class AERSSTickerTests {
      const string PublicJQuery = "https://ajax.googleapis.com/ajax/libs/jquery/1.8.2/jquery.min.js";

      static AERSSTickerTests() {
         AppDomain d = AppDomain.CurrentDomain;
         d.SetData(".appPath", d.BaseDirectory);
         d.SetData(".appVPath", "/");
         d.SetData(".hostingVirtualPath", "/");
         d.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
      }

      /// <summary>
      /// Replacing HttpContext.Current also replaces its Items, so the style sheet list starts
      /// empty for each request; the response text goes to a writer that nothing reads.
      /// </summary>
      static HttpContext NewContext(string query) {
         HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Pages/Default.aspx", query), new HttpResponse(new StringWriter()));
         return HttpContext.Current;
      }

      // Makes a page request with the given query, then lets the part create its child controls in it.
      static AERSSTicker Request(string query, AERSSTicker part) {
         HttpContext context = NewContext(query);
         Page page = new Page();
         // The page runs its own lifecycle first, so its ClientScript exists before the part
         // registers on it. The part is then attached through Page, and FindControl, which calls
         // EnsureChildControls, makes it build its children; the id "x" only triggers this.
         page.ProcessRequest(context);
         part.Page = page;
         part.FindControl("x");
         return part;
      }

      static AERSSTicker Ticker(ScrollerDirection direction, string options = "") {
         return new AERSSTicker { Ticker = true, ScrollDirection = direction, Options = options };
      }

      /// <summary>
      /// Blocks are looked up under the AERSSTicker type; the cases pass script URLs, or the name
      /// AERSToggle, as the key.
      /// </summary>
      static bool Registered(AERSSTicker part, string key) {
         return part.Page.ClientScript.IsClientScriptBlockRegistered(typeof(AERSSTicker), key);
      }

      static List<string> Styles() {
         return HttpContext.Current.Items[typeof(CssRegistration)] as List<string> ?? new List<string>();
      }

      static object Field(AERSSTicker part, string name) {
         return typeof(AERSSTicker).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(part);
      }

      static void WithAppSetting(string name, string value, Action action) {
         // Under Mono, appSettings set outside a request do not reach the requests.
         NewContext("");
         ConfigurationManager.AppSettings.Set(name, value);
         try {
            action();
         }
         finally {
            ConfigurationManager.AppSettings.Remove(name);
         }
      }

      /// <summary>
      /// SPFarm.Local is one static instance, so the version goes back to 16, its initial value,
      /// even when the action throws.
      /// </summary>
      static void OnFarm(int major, Action action) {
         SPFarm.Local.BuildVersion = new Version(major, 0, 0, 0);
         try {
            action();
         }
         finally {
            SPFarm.Local.BuildVersion = new Version(16, 0, 0, 0);
         }
      }

      [Fact]
      public void PageSetupSetsCssClassDefaultOrWpclassOption() {
         Assert.Equal("AERS AEWebpart", Request("", new AERSSTicker()).CssClass);
         Assert.Equal("mine", Request("", new AERSSTicker { Options = "wpclass=mine" }).CssClass);
      }

      [Fact]
      public void OptionsMatchNamesInAnyCaseSplitAtFirstEqualsAndLaterWins() {
         // Worked case: splitting at '|' gives WPCLASS=a and WpClass=b=c. Each pair splits at its
         // first '=', both names match wpclass, and the second value "b=c" overwrites "a".
         Assert.Equal("b=c", Request("", new AERSSTicker { Options = "WPCLASS=a|WpClass=b=c" }).CssClass);
      }

      [Fact]
      public void FadeRegistersJQueryTickerScriptAndFaderStyle() {
         // With no jquery option and no AE_jQueryUrl setting, the public jQuery URL is used; on
         // the default version 16 farm the ticker paths carry /15/.
         AERSSTicker part = Request("", Ticker(ScrollerDirection.Fade));
         Assert.True(Registered(part, PublicJQuery));
         Assert.True(Registered(part, "/_layouts/15/images/AERSSTickerWebpart/jquery.ticker.js"));
         Assert.Equal(new[] { "/_layouts/15/images/AERSSTickerWebpart/AEFader.css" }, Styles());
      }

      [Fact]
      public void JQueryOptionWinsOverAppSettingAndNoneLoadsNone() {
         // Order of choice: the jquery option, then the AE_jQueryUrl setting. "none" registers no
         // jQuery at all but still registers the ticker script.
         WithAppSetting("AE_jQueryUrl", "/app/jquery.js", () => {
            Assert.True(Registered(Request("", Ticker(ScrollerDirection.Fade)), "/app/jquery.js"));
            AERSSTicker own = Request("", Ticker(ScrollerDirection.Fade, "jquery=/own/jquery.js"));
            Assert.True(Registered(own, "/own/jquery.js"));
            Assert.False(Registered(own, "/app/jquery.js"));
            AERSSTicker none = Request("", Ticker(ScrollerDirection.Fade, "jquery=none"));
            Assert.False(Registered(none, "none"));
            Assert.True(Registered(none, "/_layouts/15/images/AERSSTickerWebpart/jquery.ticker.js"));
         });
      }

      [Fact]
      public void SliderUsesVersion15PathsFrom15AndOldPathsBefore() {
         OnFarm(15, () => {
            Assert.True(Registered(Request("", Ticker(ScrollerDirection.Slider)), "/_layouts/15/images/AERSSTickerWebpart/vanillaslider.js"));
            Assert.Equal(new[] { "/_layouts/15/images/AERSSTickerWebpart/vanillaslider.css" }, Styles());
         });
         OnFarm(14, () => {
            Assert.True(Registered(Request("", Ticker(ScrollerDirection.Slider)), "/_layouts/images/AERSSTickerWebpart/vanillaslider.js"));
            Assert.Equal(new[] { "/_layouts/images/AERSSTickerWebpart/vanillaslider.css" }, Styles());
         });
      }

      [Fact]
      public void TickerQueryForcesTickerModeAndOtherDirectionsLoadNothing() {
         // Without Ticker the Slider loads nothing, the ticker=1 query makes it load its one style
         // sheet, and a Left ticker loads no style sheet.
         Request("", new AERSSTicker { ScrollDirection = ScrollerDirection.Slider });
         Assert.Empty(Styles());
         Request("ticker=1", new AERSSTicker { ScrollDirection = ScrollerDirection.Slider });
         Assert.Single(Styles());
         Request("", Ticker(ScrollerDirection.Left));
         Assert.Empty(Styles());
      }

      [Fact]
      public void MarqueeAppSettingOverridesUseMarquee() {
         // AERS_Marquee overrides the property both ways: "0" turns off a true UseMarquee, and "1"
         // turns it on for a part that doesn't set it.
         Assert.Equal(true, Field(Request("", new AERSSTicker { UseMarquee = true }), "useMarquee"));
         WithAppSetting("AERS_Marquee", "0", () => {
            Assert.Equal(false, Field(Request("", new AERSSTicker { UseMarquee = true }), "useMarquee"));
         });
         WithAppSetting("AERS_Marquee", "1", () => {
            Assert.Equal(true, Field(Request("", new AERSSTicker()), "useMarquee"));
         });
      }

      [Fact]
      public void CollapseRegistersToggleScript() {
         // collapse=1 registers the AERSToggle script block; collapse=0 does not.
         Assert.True(Registered(Request("", new AERSSTicker { Options = "collapse=1" }), "AERSToggle"));
         Assert.False(Registered(Request("", new AERSSTicker { Options = "collapse=0" }), "AERSToggle"));
      }

      [Fact]
      public void FontAwesomeIconInTemplateOrHeaderRegistersItsStyle() {
         string fontAwesome = "//maxcdn.bootstrapcdn.com/font-awesome/4.7.0/css/font-awesome.min.css";
         // An [fa-...] token in Template or Header adds one Font Awesome sheet. Each Request makes
         // a new context, so every assertion sees only its own request's list.
         Request("", new AERSSTicker { Template = "Title;[fa-star]" });
         Assert.Equal(new[] { fontAwesome }, Styles());
         Request("", new AERSSTicker { Header = "[fa-rss] News" });
         Assert.Equal(new[] { fontAwesome }, Styles());
         Request("", new AERSSTicker { Header = "News" });
         Assert.Empty(Styles());
      }

      [Fact]
      public void DisabledByQueryOrTitleCreatesNothing() {
         // Both switches stop the part before it sets a class or builds the My Feeds button that a
         // personalized FeedURL would otherwise give.
         AERSSTicker byQuery = Request("AEdisabled=1", new AERSSTicker { FeedURL = "personalized=Feeds" });
         Assert.Equal("", byQuery.CssClass);
         Assert.Empty(byQuery.Controls);
         AERSSTicker byTitle = Request("", new AERSSTicker { Title = "News/disabled", FeedURL = "personalized=Feeds" });
         Assert.Equal("", byTitle.CssClass);
         Assert.Empty(byTitle.Controls);
      }

      [Fact]
      public void ParsedOptionWithBadNumberCountsAsZero() {
         // Worked case: "abc" and an empty string both fail to parse, and each field ends at 0
         // instead of the part throwing.
         AERSSTicker part = Request("", new AERSSTicker { Options = "maxitems=abc|newflag=" });
         Assert.Equal(0, Field(part, "maxItems"));
         Assert.Equal(0, Field(part, "newFlagDays"));
      }

      [Fact]
      public void MyFeedsButtonOpensSelectionDialogForListAndView() {
         AERSSTicker part = Request("", new AERSSTicker { FeedURL = "personalized=Feeds:Mine" });
         string button = ((LiteralControl)Assert.Single(part.Controls)).Text;
         Assert.Contains("url:'http://localhost/_layouts/AERSSTickerWebpart/AERSSelectFeeds.aspx?IsDlg=1&List=Feeds&View=Mine&ops=add'", button);
      }

      [Fact]
      public void MyFeedsEncodesQuoteAndLeavesOutMissingView() {
         // The space becomes '+' and the quote becomes %27, so the name cannot end the
         // single-quoted url string early; with no ':' the View parameter is left out.
         AERSSTicker part = Request("", new AERSSTicker { FeedURL = "personalized=Bob's Feeds" });
         Assert.Contains("?IsDlg=1&List=Bob%27s+Feeds&ops=add'", ((LiteralControl)part.Controls[0]).Text);
      }

      [Fact]
      public void EditorCarriesFeedUrlBothWays() {
         AERSSTicker part = new AERSSTicker { ID = "rss", FeedURL = "http://feeds/a" };
         // Mono's WebPart lacks CreateEditorParts, so the part's own method is reached by reflection.
         EditorPartCollection parts = (EditorPartCollection)typeof(AERSSTicker).GetMethod("CreateEditorParts").Invoke(part, null);
         MyEditor editor = Assert.IsType<MyEditor>(Assert.Single(parts));
         Assert.Equal("rss_editorPart", editor.ID);
         // The editor zone sets WebPartToEdit in a real host.
         typeof(EditorPart).GetField("webPartToEdit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, part);
         editor.SyncChanges();
         TextBox box = (TextBox)Assert.Single(editor.Controls);
         Assert.Equal("http://feeds/a", box.Text);
         // SyncChanges created the one text box; editing it and calling ApplyChanges writes the
         // new URL back to the part.
         box.Text = "http://feeds/b";
         Assert.True(editor.ApplyChanges());
         Assert.Equal("http://feeds/b", part.FeedURL);
      }

      /// <summary>
      /// Ignores its schema and answers at once with "Sales", so the part holds the value as soon
      /// as SetConnectionInterface returns.
      /// </summary>
      class FieldProvider : IWebPartField {
         public PropertyDescriptor Schema {
            get {
               return null;
            }
         }

         public void GetFieldValue(FieldCallback callback) {
            callback("Sales");
         }
      }

      [Fact]
      public void ConnectionHandsProviderValueToPart() {
         AERSSTicker part = new AERSSTicker();
         part.SetConnectionInterface(new FieldProvider());
         Assert.Equal("Sales", Field(part, "myConnField"));
      }
   }
}
