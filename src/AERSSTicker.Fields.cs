/*
 * Declares the part's instance state as one piece of the partial class. The underscore fields are
 * protected, so derived classes can reach them, and the rest are private. Fields without an
 * initializer start at their type's default: null, 0 or false.
 */
namespace AERSSTickerWebpart {
   public partial class AERSSTicker {
      // CreateChildControls calls StartsWith, Split and Contains on these four, so they start as "".
      protected string _FeedURL = "";
      protected int _NbrItems;
      protected string _BGColor;
      protected bool _ShowDate;
      protected string _TickerTitle;
      protected string _TickerDelimiter;
      protected int _ScrollSpeed;
      protected int _ScrollAmount;
      protected string _FontStyle;
      protected bool _SliderBullets;
      protected int _More;
      protected int _MaxImageWidth;
      protected string _Header = "";
      protected string _Template = "";
      protected string _Footer;
      protected bool _LinkTarget;
      protected string _Options = "";
      protected string _LicenseKey;

      /// <summary>
      /// The tests expect SetConnectionInterface to leave here the value that a connected
      /// IWebPartField provider passes to its callback.
      /// </summary>
      string myConnField;
      string aeTrace;
      string dmp;
      // The paths before version 15; CreateChildControls switches them to "/15/images" and
      // "/_layouts/15/images/AERSSTickerWebpart/".
      string images = "/images";
      string imagePath = "/_layouts/images/AERSSTickerWebpart/";
      string tickerHeight;
      string titleStyle;
      string dateFormat;
      /// <summary>
      /// Like maxItems, it is set from the Options string, and the tests expect a value that is
      /// empty or not a number to leave 0.
      /// </summary>
      int newFlagDays;
      string emptyMessage;
      string cssStyle;
      bool titleLinkEnabled;
      string linkColumn;
      int timeout;
      string customDetailView;
      string descriptionTag;
      string pubdateTag;
      string bodyColumn;
      string replaceString;
      string removeString;
      bool openInPopup;
      string trailer;
      string culture;
      int maxItems;
      string fontAwesomeStyle;
      string marqueeOption;
      string FeedListname;
      string FeedViewname;
      string error;
   }
}
