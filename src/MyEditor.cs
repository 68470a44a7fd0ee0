/*
 * SyncChanges copies the edited part's FeedURL into the text box, and ApplyChanges copies the box
 * back to the part. Each first calls EnsureChildControls, so the box exists whichever runs first,
 * and ApplyChanges always reports success.
 */
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace AERSSTickerWebpart {
   // The part's own tool-pane section: one box for the feed URL.
   public class MyEditor : EditorPart {
      TextBox feedUrlBox;

      public MyEditor() {
         this.Title = "RSS Feed";
      }

      protected override void CreateChildControls() {
         feedUrlBox = new TextBox();
         this.Controls.Add(feedUrlBox);
      }

      public override void SyncChanges() {
         EnsureChildControls();
         feedUrlBox.Text = ((AERSSTicker)WebPartToEdit).FeedURL;
      }

      public override bool ApplyChanges() {
         EnsureChildControls();
         ((AERSSTicker)WebPartToEdit).FeedURL = feedUrlBox.Text;
         return true;
      }
   }
}
