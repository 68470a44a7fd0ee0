/*
 * Configures a SharePoint web part that shows feed items, holding its persisted user-editable
 * settings, its custom editor, a field-consumer connection and the setup done before rendering.
 * CreateChildControls derives the working fields from the persisted properties, the query string,
 * web.config app settings and the pipe-delimited Options string, then registers the scripts and
 * stylesheets the chosen display mode needs. OnPreRender later stamps InstallDate on first render
 * and asks personalization to save it. When the request or title marks the part as disabled, both
 * methods return early and every working field keeps its default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

namespace AERSSTickerWebpart {
   public partial class AERSSTicker : WebPart {
      /// <summary>
      /// Backing fields for the persisted properties; the working copies below (ticker, useMarquee)
      /// are derived from them on each request so that query string or app setting overrides never
      /// get saved back.
      /// </summary>
      protected bool _Ticker;
      protected bool _Tabs;
      protected ScrollerDirection _ScrollDirection;
      protected bool _ShowStartStop;
      protected bool _UseMarquee;
      protected bool _SliderAutoplay;
      protected bool _SliderNavigation;
      protected bool _SuppressHtml;
      protected bool _NewFlag;
      protected int _CacheDuration;
      protected int _PageReload;
      protected DateTime _InstallDate;

      /// <summary>
      /// Connected field provider, kept after SetConnectionInterface; the value itself arrives
      /// through ReceiveField.
      /// </summary>
      IWebPartField myProvider;
      /// <summary>
      /// Effective marquee choice: starts from UseMarquee but a non-empty AERS_Marquee app setting
      /// replaces it ("1" means true, anything else false).
      /// </summary>
      bool useMarquee;
      /// <summary>
      /// True when FeedURL starts with "personalized", which adds the My Feeds button.
      /// </summary>
      bool personalized;
      LiteralControl MyFeedsButton;
      /// <summary>
      /// Set by any non-empty AEtrace query value, then overridden by a trace option if one is
      /// present.
      /// </summary>
      bool trace;
      /// <summary>
      /// Set only when ticker mode is on and the scroll direction is Fade.
      /// </summary>
      bool fader;
      int SPVersion;
      /// <summary>
      /// Parsed from the titlelength option; stays 0 when the option is missing or not a number.
      /// </summary>
      int titleMaxLength;
      bool suppressTooltip;
      int faderWidth;
      /// <summary>
      /// True for AEdisabled=1 in the query string or a title ending in "/disabled"; it
      /// short-circuits both CreateChildControls and OnPreRender.
      /// </summary>
      bool isDisabled;
      /// <summary>
      /// Only the trace option value "2" sets this, and it also forces trace on.
      /// </summary>
      bool traceFeed;
      bool expandCollapse;
      int tickerOffset;
      bool useInternalFieldNames;
      bool allAttachments;
      bool includeHiddenFields;
      bool addNewItem;
      bool checkForEmbeddedPicture;
      /// <summary>
      /// Defaults to true on SharePoint major version 15 and later; the tls option overrides it
      /// either way.
      /// </summary>
      bool useTls;
      int SPBuild;
      /// <summary>
      /// Set only when ticker mode is on and the scroll direction is Slider.
      /// </summary>
      bool slider;
      /// <summary>
      /// Effective ticker mode: the Ticker property, forced on by ticker=1 in the query string; the
      /// query string can't turn it off.
      /// </summary>
      bool ticker;
      /// <summary>
      /// True when the request carries a non-empty "ifr" query value.
      /// </summary>
      bool isSPFx;
      /// <summary>
      /// True when a "wp" query key is present at all, even with an empty value; OnPreRender then
      /// does nothing.
      /// </summary>
      bool isTile;
      /// <summary>
      /// Starts from the AERS_UseModifiedDate app setting; the showdate option replaces it.
      /// </summary>
      bool useModifiedDate;
      #region Persisted Properties

      /// <summary>
      /// A value starting with "personalized" is not fetched as a URL here: text after the first
      /// '=' is read as a list name, optionally followed by ':' and a view name.
      /// </summary>
      [WebDescription("Enter the URL of the desired RSS Feed"), Personalizable(),
       WebBrowsable(true), WebDisplayName("RSS Feed URL")]
      public string FeedURL {
         get {
            return _FeedURL;
         }

         set {
            _FeedURL = value;
         }
      }

      [WebDisplayName("Nbr. of feed items"), WebDescription("Enter the number of feed items to be displayed"),
       WebBrowsable(true), Personalizable()]
      public int NbrItems {
         get {
            return _NbrItems;
         }

         set {
            _NbrItems = value;
         }
      }

      [WebBrowsable(true), Personalizable(), WebDisplayName("Background Color"),
       WebDescription("Enter the background color either as a hex RGB value or an HTML color name")]
      public string BGColor {
         get {
            return _BGColor;
         }

         set {
            _BGColor = value;
         }
      }

      [WebBrowsable(true), WebDisplayName("Show Feed as a Ticker"),
       WebDescription("Switch between ticker and list view"),
       Personalizable()]
      public bool Ticker {
         get {
            return _Ticker;
         }

         set {
            _Ticker = value;
         }
      }

      [WebDisplayName("Show Feed Tabs"), WebDescription("display a tab strip if using multiple feeds"),
       WebBrowsable(true), Personalizable()]
      public bool Tabs {
         get {
            return _Tabs;
         }

         set {
            _Tabs = value;
         }
      }

      [WebDisplayName("Show Feed Date"),
       WebDescription("display or hide the feed item publication dates"), Personalizable(),
       WebBrowsable(true)]
      public bool ShowDate {
         get {
            return _ShowDate;
         }

         set {
            _ShowDate = value;
         }
      }

      [WebBrowsable(true), Category("RSS Ticker Settings"),
       WebDescription("Prefix the ticker with an optional custom title"),
       WebDisplayName("Ticker Title"), Personalizable()]
      public string TickerTitle {
         get {
            return _TickerTitle;
         }

         set {
            _TickerTitle = value;
         }
      }

      [WebDescription("Ticker delimiter string"), WebBrowsable(true), Category("RSS Ticker Settings"),
       WebDisplayName("Ticker Delimiter"), Personalizable()]
      public string TickerDelimiter {
         get {
            return _TickerDelimiter;
         }

         set {
            _TickerDelimiter = value;
         }
      }

      [WebBrowsable(true), Category("RSS Ticker Settings"), WebDisplayName("Scroll Delay"),
       WebDescription("Enter the marquee scroll delay in milliseconds (1=fastest)"),
       Personalizable()]
      public int ScrollSpeed {
         get {
            return _ScrollSpeed;
         }

         set {
            _ScrollSpeed = value;
         }
      }

      [WebBrowsable(true), Category("RSS Ticker Settings"), WebDisplayName("Scroll Amount"),
       WebDescription("Enter the marquee scroll amount in pixels"), Personalizable()]
      public int ScrollAmount {
         get {
            return _ScrollAmount;
         }

         set {
            _ScrollAmount = value;
         }
      }

      /// <summary>
      /// Fade and Slider choose the script and stylesheet set registered in CreateChildControls;
      /// they only take effect when ticker mode is on.
      /// </summary>
      [WebBrowsable(true), Category("RSS Ticker Settings"),
       WebDescription("Ticker Scroll Direction"), Personalizable(),
       WebDisplayName("Scroll Direction")]
      public ScrollerDirection ScrollDirection {
         get {
            return _ScrollDirection;
         }

         set {
            _ScrollDirection = value;
         }
      }

      [WebDescription("show or hide the Ticker start/stop and direction controls"),
       Category("RSS Ticker Settings"), Personalizable(), WebBrowsable(true),
       WebDisplayName("Show Start/Stop Controls")]
      public bool ShowStartStop {
         get {
            return _ShowStartStop;
         }

         set {
            _ShowStartStop = value;
         }
      }

      /// <summary>
      /// Can be overridden per farm by the AERS_Marquee app setting, so the saved value isn't
      /// always the one used.
      /// </summary>
      [WebDescription("use the HTML Marquee tag instead of the JavaScript ticker"),
       Personalizable(), WebBrowsable(true), WebDisplayName("Use HTML Marquee"),
       Category("RSS Ticker Settings")]
      public bool UseMarquee {
         get {
            return _UseMarquee;
         }

         set {
            _UseMarquee = value;
         }
      }

      [Category("RSS Ticker Settings"), Personalizable(),
       WebDescription("Enter the optional custom font CSS style"), WebBrowsable(true),
       WebDisplayName("Font Style")]
      public string FontStyle {
         get {
            return _FontStyle;
         }

         set {
            _FontStyle = value;
         }
      }

      [WebDisplayName("Slider Autoplay"),
       WebDescription("enables or disables the 'autoplay' slide show"),
       Category("RSS Slider Settings"), Personalizable(), WebBrowsable(true)]
      public bool SliderAutoplay {
         get {
            return _SliderAutoplay;
         }

         set {
            _SliderAutoplay = value;
         }
      }

      [WebBrowsable(true), Category("RSS Slider Settings"),
       WebDescription("show or hide the Slider navigation bullets"), Personalizable(),
       WebDisplayName("Slider Bullets")]
      public bool SliderBullets {
         get {
            return _SliderBullets;
         }

         set {
            _SliderBullets = value;
         }
      }

      [WebDescription("show or hide the Slider navigation arrows"),
       Category("RSS Slider Settings"), Personalizable(), WebBrowsable(true),
       WebDisplayName("Slider Arrows")]
      public bool SliderNavigation {
         get {
            return _SliderNavigation;
         }

         set {
            _SliderNavigation = value;
         }
      }

      [WebDisplayName("Max. nbr. of words displayed"), Personalizable(),
       WebDescription("Limit the number of words displayed"), WebBrowsable(true)]
      public int More {
         get {
            return _More;
         }

         set {
            _More = value;
         }
      }

      [WebBrowsable(true), WebDisplayName("Suppress HTML"),
       WebDescription("Suppress the HTML tags in the Feed body"), Personalizable()]
      public bool SuppressHtml {
         get {
            return _SuppressHtml;
         }

         set {
            _SuppressHtml = value;
         }
      }

      [Personalizable(), WebDescription("Enter the maximum image width in pixels"),
       WebBrowsable(true), WebDisplayName("Maximum Image Width")]
      public int MaxImageWidth {
         get {
            return _MaxImageWidth;
         }

         set {
            _MaxImageWidth = value;
         }
      }

      [Personalizable(), WebDisplayName("Header Text"),
       WebDescription("optionally display a custom web part header"), WebBrowsable(true)]
      public string Header {
         get {
            return _Header;
         }

         set {
            _Header = value;
         }
      }

      /// <summary>
      /// Any "[fa-" marker in this text or in Header makes CreateChildControls register the icon
      /// font stylesheet.
      /// </summary>
      [WebDisplayName("Field Template"), Personalizable(),
       WebDescription(
          "optionally enter the List columns (separated by semicolons) to be displayed"),
       WebBrowsable(true)]
      public string Template {
         get {
            return _Template;
         }

         set {
            _Template = value;
         }
      }

      [WebDisplayName("Footer Text"), WebBrowsable(true), Personalizable(),
       WebDescription("optionally display a custom web part footer")]
      public string Footer {
         get {
            return _Footer;
         }

         set {
            _Footer = value;
         }
      }

      [Personalizable(), WebBrowsable(true), WebDisplayName("Open Links in new window"),
       WebDescription("Open underlying image links in new window")]
      public bool LinkTarget {
         get {
            return _LinkTarget;
         }

         set {
            _LinkTarget = value;
         }
      }

      [Personalizable(), WebBrowsable(true),
       WebDescription("display the 'New' icon flag in the post title for new posts"),
       WebDisplayName("Show 'New' icon for new posts")]
      public bool NewFlag {
         get {
            return _NewFlag;
         }

         set {
            _NewFlag = value;
         }
      }

      [WebBrowsable(true), WebDisplayName("Cache Retention Time"),
       WebDescription("Enter the cache retention time in minutes"), Personalizable()]
      public int CacheDuration {
         get {
            return _CacheDuration;
         }

         set {
            _CacheDuration = value;
         }
      }

      [WebBrowsable(true),
       WebDescription("Enter the page refresh interval in minutes (0 = no page refresh)"),
       Personalizable(), WebDisplayName("Page Refresh Interval")]
      public int PageReload {
         get {
            return _PageReload;
         }

         set {
            _PageReload = value;
         }
      }

      /// <summary>
      /// Pipe-separated name=value pairs, for example "titlelength=40|popup=1"; names match
      /// case-insensitively, values are kept as typed, and unknown names are ignored.
      /// </summary>
      [WebDescription("Enter additional web part options as needed"),
       WebDisplayName("Options"), Personalizable(), WebBrowsable(true)]
      public string Options {
         get {
            return _Options;
         }

         set {
            _Options = value;
         }
      }

      [WebBrowsable(true), WebDescription("Enter your Product License Key"), Personalizable(),
       WebDisplayName("License Key")]
      public string LicenseKey {
         get {
            return _LicenseKey;
         }

         set {
            _LicenseKey = value;
         }
      }

      /// <summary>
      /// Hidden from the property pane but still personalizable, so the value OnPreRender stamps is
      /// stored with the part.
      /// </summary>
      [WebBrowsable(false), WebDisplayName("Install Date"), Personalizable()]
      public DateTime InstallDate {
         get {
            return _InstallDate;
         }

         set {
            _InstallDate = value;
         }
      }
      #endregion /* Persisted Properties */
      

      /// <summary>
      /// Supplies one custom editor instead of the generated property grid; its ID is built from
      /// this part's ID so two instances on a page don't collide.
      /// </summary>
      public override EditorPartCollection CreateEditorParts() {
         ArrayList editorParts = new ArrayList();
         MyEditor p = new MyEditor();
         p.ID = this.ID + "_editorPart";
         editorParts.Add(p);
         return new EditorPartCollection(editorParts);
      }


      /// <summary>
      /// Callback target for the connected provider; a null value leaves the previous field value
      /// in place, and a value that isn't a string makes the cast throw.
      /// </summary>
      private void ReceiveField(object objField) {
         if (objField != null) {
            myConnField = (string)objField;
         }
      }

      /// <summary>
      /// Consumer endpoint named "Field"; it keeps the provider and asks it for its value right
      /// away, which arrives through ReceiveField.
      /// </summary>
      [ConnectionConsumer("Field")]
      public void SetConnectionInterface(IWebPartField provider) {
         myProvider = provider;
         provider.GetFieldValue(new FieldCallback(ReceiveField));
      }


      protected override void CreateChildControls() {
         // Checked first so a disabled part skips every setting, script and stylesheet below.
         isDisabled = this.Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled");
         if (isDisabled) {
            return;
         }
         aeTrace = HttpContext.Current.Request.QueryString["AEtrace"];
         trace = !String.IsNullOrEmpty(aeTrace);
         isSPFx = !String.IsNullOrEmpty(this.Page.Request.QueryString["ifr"]);
         isTile = HttpContext.Current.Request.QueryString["wp"] != null;
         // The farm's major version picks the versioned layouts paths and the defaults for
         // titleStyle and useTls below.
         SPVersion = SPFarm.Local.BuildVersion.Major;
         SPBuild = SPFarm.Local.BuildVersion.Build;
         // dmp collects HTML list items used as trace output.
         dmp += "<li>SP Version=" + SPVersion + "|Build=" + SPBuild;
         if (SPVersion >= 15) {
            images = "/15/images";
            imagePath = "/_layouts/15/images/AERSSTickerWebpart/";
         }
         tickerHeight = ConfigurationSettings.AppSettings["AERS_TickerHeight"];
         titleStyle = ConfigurationSettings.AppSettings["AERS_TitleStyle"];
         // Bold titles are the fallback only for versions below 15 and only when no
         // AERS_TitleStyle setting exists.
         if (String.IsNullOrEmpty(titleStyle) && SPVersion < 15) {
            titleStyle = "font-weight:bold";
         }
         dateFormat = ConfigurationSettings.AppSettings["AERS_DateFormat"];
         string s = ConfigurationSettings.AppSettings["AE_NewFlag"];
         if (!String.IsNullOrEmpty(s)) {
            // int.Parse throws on a non-numeric AE_NewFlag value, while the newflag option below
            // uses TryParse and falls back to 0.
            newFlagDays = int.Parse(s);
         }
         string jqurl = "";
         string wpstyle = "";
         if (SPVersion > 14) {
            useTls = true;
         }
         useModifiedDate = ConfigurationSettings.AppSettings["AERS_UseModifiedDate"] == "1";
         // Options come after the app settings, so tickerheight, titlestyle, dateformat, newflag,
         // tls and showdate override their web.config or version-based values.
         foreach (string rawOption in _Options.Split('|')) {
            string option = rawOption;
            string param = "";
            // Only an '=' after the first character splits name from value; "popup" or "=1"
            // becomes an option name with an empty param, and later '=' characters stay in the
            // value.
            int ipos = option.IndexOf("=");
            if (ipos > 0) {
               param = option.Substring(ipos + 1);
               option = option.Substring(0, ipos);
            }
            switch (option.ToLower()) {
            case "titlelength":
               // Each TryParse writes 0 into its target when the value doesn't parse, replacing
               // any earlier value.
               Int32.TryParse(param, out titleMaxLength);
               break;
            case "empty":
               emptyMessage = param;
               break;
            case "tooltip":
               suppressTooltip = param == "0";
               break;
            case "css":
               cssStyle = param;
               break;
            case "tickerheight":
               tickerHeight = param;
               break;
            case "faderwidth":
               Int32.TryParse(param, out faderWidth);
               break;
            case "titlestyle":
               titleStyle = param;
               break;
            case "titlelink":
               titleLinkEnabled = param == "1";
               break;
            case "linkcolumn":
               linkColumn = param;
               break;
            case "timeout":
               Int32.TryParse(param, out timeout);
               break;
            case "detailview":
               customDetailView = param;
               break;
            case "description":
               descriptionTag = param;
               break;
            case "pubdate":
               pubdateTag = param;
               break;
            case "body":
               bodyColumn = param;
               break;
            case "replace":
               replaceString = param;
               break;
            case "remove":
               removeString = param;
               break;
            case "popup":
               openInPopup = param == "1";
               break;
            case "collapse":
               expandCollapse = param == "1";
               break;
            case "trailer":
               trailer = param;
               break;
            case "dateformat":
               dateFormat = param;
               break;
            case "jquery":
               jqurl = param;
               break;
            case "tickeroffset":
               int.TryParse(param, out tickerOffset);
               break;
            case "internalfieldnames":
               useInternalFieldNames = param == "1";
               break;
            case "allattachments":
               allAttachments = param == "1";
               break;
            case "wpclass":
               wpstyle = param;
               break;
            case "culture":
               culture = param;
               break;
            case "maxitems":
               int.TryParse(param, out maxItems);
               break;
            case "hiddenfields":
               includeHiddenFields = param == "1";
               break;
            case "newflag":
               int.TryParse(param, out newFlagDays);
               break;
            case "addnewitem":
               addNewItem = param == "1";
               break;
            case "fontawesomestyle":
               fontAwesomeStyle = param;
               break;
            case "embeddedpictures":
               checkForEmbeddedPicture = param == "1";
               break;
            case "tls":
               useTls = param == "1";
               break;
            case "showdate":
               useModifiedDate = param == "1";
               break;
            case "trace":
               // "1" turns on trace, "2" turns on both trace and traceFeed, and any other value
               // turns both off, even when AEtrace was in the query string.
               trace = param == "1";
               traceFeed = param == "2";
               if (traceFeed) {
                  trace = true;
               }
               break;
            }
            // Angle brackets become square brackets so option values show as text in the trace
            // list rather than as markup.
            dmp += "<li>Option " + option + "=" + param.Replace("<", "[").Replace(">", "]");
         }
         ticker = _Ticker;
         if (this.Page.Request.QueryString["ticker"] == "1") {
            ticker = true;
         }
         // Read here and not earlier so that the app setting, when present, wins over the saved
         // property.
         useMarquee = _UseMarquee;
         marqueeOption = ConfigurationSettings.AppSettings["AERS_Marquee"];
         if (!String.IsNullOrEmpty(marqueeOption)) {
            useMarquee = marqueeOption == "1";
         }
         // Runs after the options are parsed so the working fields are set before any base child
         // control work.
         base.CreateChildControls();

         if (!String.IsNullOrEmpty(wpstyle)) {
            this.CssClass = wpstyle;
         }
         else {
            this.CssClass = "AERS AEWebpart";
         }
         // For example "personalized=News:Mine" gives FeedListname "News" and FeedViewname "Mine";
         // "personalized=News" sets only the list name, and a value without '=' leaves
         // FeedListname unchanged.
         personalized = _FeedURL.StartsWith("personalized");
         if (personalized) {
            if (_FeedURL.Contains("=")) {
               int i1 = _FeedURL.IndexOf("=");
               FeedListname = _FeedURL.Substring(i1 + 1);
               i1 = FeedListname.IndexOf(":");
               if (i1 > 0) {
                  FeedViewname = FeedListname.Substring(i1 + 1);
                  FeedListname = FeedListname.Substring(0, i1);
               }
            }
            string webUrl = SPContext.Current.Web.Url;
            // List and view names go through EncodeQueryValue because the URL is placed inside a
            // single-quoted JavaScript string within a double-quoted onclick attribute.
            string url = webUrl + "/_layouts/AERSSTickerWebpart/AERSSelectFeeds.aspx?IsDlg=1&List=" + EncodeQueryValue(FeedListname);
            if (!String.IsNullOrEmpty(FeedViewname)) {
               url += "&View=" + EncodeQueryValue(FeedViewname);
            }
            // The dialog opens with ops=add, and its return value goes to the client function
            // RefreshCallback.
            string btnJavaScript = "javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + url + "&ops=add', title:'Select RSS Feeds', dialogReturnValueCallback:RefreshCallback})}tdql1();";
            MyFeedsButton = new LiteralControl();
            MyFeedsButton.Text = "&nbsp;<input style='font-size:8pt' type=button value='My Feeds' onclick=\"" + btnJavaScript + "\">";
            this.Controls.Add(MyFeedsButton);
         }

         if (ticker) {
            if (_ScrollDirection == ScrollerDirection.Fade) {
               // The jquery option wins, then the AE_jQueryUrl app setting, then a default public
               // URL; "none" skips loading jQuery but the ticker script is still registered.
               if (String.IsNullOrEmpty(jqurl)) {
                  jqurl = ConfigurationSettings.AppSettings["AE_jQueryUrl"];
               }
               bool useJQuery = true;
               if (!String.IsNullOrEmpty(jqurl)) {
                  if (jqurl == "none") {
                     useJQuery = false;
                  }
                  if (trace) {
                     dmp += "<li>jQuery Url=" + jqurl;
                  }
               }
               else {
                  jqurl = "https://ajax.googleapis.com/ajax/libs/jquery/1.8.2/jquery.min.js";
               }
               if (!Page.ClientScript.IsClientScriptBlockRegistered(jqurl)) {
                  if (useJQuery) {
                     // Register the script.
                     string scriptToRegister = string.Format(@"<script language='javascript' src='{0}'></script>", jqurl);
                     // The key is the URL itself, so instances of this class on one page emit the
                     // same script block only once.
                     Page.ClientScript.RegisterClientScriptBlock(GetType(), jqurl, scriptToRegister);
                  }
               }
               string js = imagePath + "jquery.ticker.js";
               if (!Page.ClientScript.IsClientScriptBlockRegistered(js)) {
                  // Register the script.
                  string scriptToRegister = string.Format(@"<script language='javascript' src='{0}'></script>", js);
                  Page.ClientScript.RegisterClientScriptBlock(GetType(), js, scriptToRegister);
               }
               CssRegistration.Register(imagePath + "AEFader.css");
               fader = true;
            }
            else if (_ScrollDirection == ScrollerDirection.Slider) {
               // On version 15 and later this path matches imagePath, since images is
               // "/15/images".
               CssRegistration.Register("/_layouts" + images + "/AERSSTickerWebpart/vanillaslider.css");
               slider = true;
               string js = imagePath + "vanillaslider.js";
               if (!Page.ClientScript.IsClientScriptBlockRegistered(js)) {
                  // Register the script.
                  string scriptToRegister = string.Format(@"<script language='javascript' src='{0}'></script>", js);
                  Page.ClientScript.RegisterClientScriptBlock(GetType(), js, scriptToRegister);
               }
            }
         }

         // The toggle shows a hidden element and hides a shown one; an element whose display is
         // neither value becomes visible on the first click.
         if (expandCollapse) {
            string js = @"
                   function AERStoggle(itemid){
                     var e = document.getElementById(itemid);
                     if (e.style.display == 'block') {
                        e.style.display = 'none';
                     }
                     else {
                        e.style.display = 'block';
                     }
                   }";
            // The final true makes ASP.NET add the script tags around the plain function text.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "AERSToggle", js, true);
         }
         // Add Font Awesome when the template or header uses its icons
         if (_Template.Contains("[fa-") || _Header.Contains("[fa-")) {
            CssRegistration.Register("//maxcdn.bootstrapcdn.com/font-awesome/4.7.0/css/font-awesome.min.css");
         }
      }



      /// <summary>
      /// Returns null or empty input unchanged; UrlEncode leaves apostrophes as they are, so they
      /// become %27 to keep them from ending the JavaScript string literal.
      /// </summary>
      private static string EncodeQueryValue(string value) {
         if (String.IsNullOrEmpty(value)) {
            return value;
         }
         return HttpUtility.UrlEncode(value).Replace("'", "%27");
      }

      /// <summary>
      /// Disabled parts and requests with a "wp" query key skip the install date stamp.
      /// </summary>
      protected override void OnPreRender(EventArgs e) {
         if (isDisabled || isTile) {
            return;
         }
         // DateTime.MinValue is the field's default, so this branch runs only until a date has
         // been saved once.
         if (InstallDate == DateTime.MinValue) {
            bool manager = false;
            try {
               WebPartManager mgr = WebPartManager.GetCurrentWebPartManager(this.Page);
               manager = (mgr != null);
            }
            catch (Exception ex) {
               // An exception here is appended to the error text, and manager stays false so the
               // date isn't marked for saving.
               error += "Web Part Manager:" + ex.Message;
            }
            InstallDate = DateTime.Now;
            if (manager) {
               // Marking personalization dirty makes the web part framework persist the new
               // InstallDate; without a manager the date is set for this request only.
               SetPersonalizationDirty();
            }
         }
      }
   }
}
