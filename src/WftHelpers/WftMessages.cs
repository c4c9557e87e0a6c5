/*
 * Declares the fixed set of request and reply records that pass between client and server.
 * System.Text.Json writes each one as a JSON object whose "$type" property holds the short name
 * listed on the base.
 */
using System;
using System.Text.Json.Serialization;

namespace wft_helpers
{
    /// <summary>
    /// Reading as the base accepts only these "$type" names. Byte array fields travel as base64
    /// strings.
    /// </summary>
    [JsonDerivedType(typeof(WftCloseMessage), "close")]
    [JsonDerivedType(typeof(WftDirMessage), "dir")]
    [JsonDerivedType(typeof(WftDirRespMessage), "dir_resp")]
    [JsonDerivedType(typeof(WftCdMessage), "cd")]
    [JsonDerivedType(typeof(WftStatusMessage), "status")]
    [JsonDerivedType(typeof(WftDownloadMessage), "download")]
    [JsonDerivedType(typeof(WftDownloadDataMessage), "download_data")]
    [JsonDerivedType(typeof(WftUploadMessage), "upload")]
    public abstract record WftMessage;

    public record WftCloseMessage(int Code) : WftMessage;

    public record WftDirMessage(string Path) : WftMessage;

    public record WftDirRespMessage(string[] Dirs) : WftMessage;

    public record WftCdMessage(string Path) : WftMessage;

    public record WftStatusMessage(int StatusCode) : WftMessage;

    public record WftDownloadMessage(string Path) : WftMessage;

    public record WftDownloadDataMessage(byte[] FileData) : WftMessage;

    public record WftUploadMessage(string Path, byte[] Data) : WftMessage;
}
