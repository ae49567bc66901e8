namespace LantaNix.App;

/// <summary>
/// Reply of the download server: the raw link of the new version's zip.
/// </summary>
public class DownloadLinkResponse
{
    public string DownloadLink { get; set; }
}
