namespace PeldaRia.AR
{
    /// <summary>
    /// The stage of loading a route's AR data, reported with the stage's progress.
    /// </summary>
    public enum LoadARDataProgress
    {
        LoadingARFile,
        LoadingPanoramas,
        LoadingModels
    }
}
