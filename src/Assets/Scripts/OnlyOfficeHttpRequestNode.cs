/*
 * Declares an empty component and a data class holding an uploaded file's name and document type.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Text.Json.Serialization;
using System.Text.Json;
using Vuplex.WebView;
using InitData;
using OpenTelemetry.Trace;


public class OnlyOfficeHttpRequestNode : MonoBehaviour{

}

public class UploadResponse
{
    public string filename { get; set; }
    public string documentType {get; set;}
}
