namespace AMF
{
    /// <summary>
    /// Called by the context when the data of a surface it tracks is released.
    /// </summary>
    public delegate void OnSurfaceDataRelease(AMFSurface surface);
}
