namespace Valnelix.Images {
    /// <summary>
    /// Icon sizes in pixels, for Util.GetImageList.
    /// </summary>
    public enum IconSize {
        Small20 = 20,
        Small32 = 32
    }
}
