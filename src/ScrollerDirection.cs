namespace AERSSTickerWebpart {
   // The marquee directions, then Fade and Slider, which CreateChildControls treats apart.
   public enum ScrollerDirection {
      Left,
      Right,
      Up,
      Down,
      Fade,
      Slider
   }
}
