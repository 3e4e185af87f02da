namespace BraveTor.ZoomAndPan
{
    /// <summary>
    /// What a mouse drag over the map is currently doing.
    /// </summary>
    public enum MouseHandlingMode
    {
        None,
        Panning,
    }
}
