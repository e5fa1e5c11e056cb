/*
 * Carries the outcome of a metadata request: a result state, the asset name, a message and an
 * optional key-value data map that defaults to null.
 */
using System.Collections.Generic;

public class DownloadMetaResult
{
    public ResultState result;

    public string asset;

    public string message;

    public Dictionary<string, object> data;

    public DownloadMetaResult(ResultState state, string asset, string message, Dictionary<string, object> data = null)
    {
        this.result = state;
        this.asset = asset;
        this.message = message;
        this.data = data;
    }
}
