/*
 * Downloads text from a URL, deserializes it as a JSON array of records, and splits four fields of
 * each record into parallel text lists. JSON_Attributes defines the record shape:
 * JavaScriptSerializer matches JSON keys to its property names, so the keys body, lat, longitude
 * and sent_at fill it. SolveInstance makes the request, parses the result and sets the outputs in
 * one synchronous pass, and it rebuilds the four public lists on each solve.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Timers;
using System.Net;
using System.Web.Script.Serialization;

using Rhino.Geometry;
using Rhino.Collections;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;


/// <summary>
/// Shape for a JSON object whose datastreams key holds an array of records.
/// </summary>
public class JSON_obj
{
    private List<JSON_Attributes> m_datastreams;
    public List<JSON_Attributes> datastreams
    {
        get { return m_datastreams; }
        set { m_datastreams = value; }
    }
}
public class JSON_Attributes
{
    private string m_body;
    public string body
    {
        get { return m_body; }
        set { m_body = value; }
    }

    private string m_lat;
    public string lat
    {
        get {return m_lat; }
            set {m_lat = value; }
    }

    /// <summary>
    /// The backing field name differs from the property name, and the serializer matches the JSON
    /// key longitude, not long.
    /// </summary>
    private string m_long;
    public string longitude
    {
        get { return m_long; }
        set { m_long = value; }
    }

    private string m_sent_at;
    public string sent_at
    {
        get { return m_sent_at; }
        set { m_sent_at = value; }
    }


} 
namespace Firefly_X
{
    public class JSON_Parser : GH_Component
    {
        public string[] splitvalues;

        /// <summary>
        /// These are rebuilt on every solve, so they hold only the latest download's values,
        /// index-aligned across all four lists.
        /// </summary>
        public List<string> body;
        public List<string> lats;
        public List<string> longs;
        public List<string> timestamps;
        /// <summary>
        /// Initializes a new instance of the JSON_Parser class.
        /// </summary>
        public JSON_Parser()
            : base("JSON Parser", "JSON", "Parse through a JSON file","Extra","JSON")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("URL", "U", "Web address of feed.", GH_ParamAccess.item);
            // The default text means this input is satisfied even when it is left unconnected.
            pManager.AddTextParameter("API Key", "A", "Users API Key", GH_ParamAccess.item, "YOUR_API_KEY");
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Body", "Body", "Body", GH_ParamAccess.list);
            pManager.AddTextParameter("Latitute", "Latitude", "Latitude", GH_ParamAccess.list);
            pManager.AddTextParameter("Longitude", "Longitude", "Longitude", GH_ParamAccess.list);
            pManager.AddTextParameter("TimeStamp", "TimeStamp", "TimeStamp", GH_ParamAccess.list);
        }

        /// <summary>
        /// Its signature takes a document, as Grasshopper's scheduling callbacks do. When invoked,
        /// it marks this component expired without starting a new solution itself.
        /// </summary>
        private void ScheduleDelegate(GH_Document doc) { ExpireSolution(false); }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_String url = new GH_String();
            GH_String apiKey = new GH_String();
            if (!DA.GetData(0, ref url)) return;
            if (!DA.GetData(1, ref apiKey)) return;
            // An empty URL ends the solve with no request and no output.
            if (url.Value.Length == 0) return;

            WebClient webClient = new WebClient();
            // This blocks the solve until the whole response arrives, and network errors surface
            // as exceptions from this call.
            var json = webClient.DownloadString(url.Value);
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            body = new List<string>();
            lats = new List<string>();
            longs = new List<string>();
            timestamps = new List<string>();

            // The top-level JSON must be an array. Each element becomes one record, and any key
            // absent from an element leaves that property null.
            List<JSON_Attributes> phant_json = javaScriptSerializer.Deserialize<List<JSON_Attributes>>(json);
            for (var i = 0; i < phant_json.Count; i++)
            {
                // Calling ToString on a null property throws, so a record missing body, lat or
                // sent_at stops the solve. Longitude is added as it is, so a missing one becomes a
                // null entry.
                body.Add(phant_json[i].body.ToString());
                lats.Add(phant_json[i].lat.ToString());
                longs.Add(phant_json[i].longitude);
                timestamps.Add(phant_json[i].sent_at.ToString());
            }

            DA.SetDataList(0, body);
            DA.SetDataList(1, lats);
            DA.SetDataList(2, longs);
            DA.SetDataList(3,timestamps);
          
            webClient.Dispose();


        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{af7874c7-1ff9-4b8e-b8ba-48f316333706}"); }
        }

        public override GH_Exposure Exposure
        {
            // Hidden keeps the component off the toolbar.
            get { return GH_Exposure.hidden; }
        }
    }
}
