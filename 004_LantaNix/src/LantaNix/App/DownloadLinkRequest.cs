/*
 * Query for the update download link, with a fixed resource path and an empty JSON body.
 */
using LantaNix.Communication;

namespace LantaNix.App;

public class DownloadLinkRequest : IBelvodorQuery
{
    public DownloadLinkRequest()
    {
    }

    public string GetResourcePath() => "https://api.vendor.example/bim/download/";

    public string ToJson() => "";
}
