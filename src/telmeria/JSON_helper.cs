/*
 * Sends JSON over HTTP and builds small JSON request bodies. The PUT, POST and GET methods each
 * store the server's reply text in the public json_reponse field on success and return true. On an
 * exception they log it, build a Rollbar object from it and return false, leaving json_reponse as
 * it was. parse_string reads values out of whatever json_reponse holds, so it needs a successful
 * request or set_response first. post_metric also overwrites json_reponse but reports nothing
 * back. The build_ methods stand alone and only return serialized JObjects.
 */
using System;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO; // for StreamReader
using System.Net;


namespace telmeria
{
    class JSON_helper
    {

        /// <summary>
        /// Written by every successful request and by set_response, and read only by parse_string;
        /// it starts empty, which parse_string cannot parse.
        /// </summary>
        public string json_reponse = "";
        

        /// <summary>
        /// Sends json as a UTF-8 PUT body with a JSON content type, storing the reply on success.
        /// </summary>
        public bool http_put(string url, string json)
        {

            try
            {


                
                DebugContainer.debug.write_debug("Starting HTTP PUT");
                DebugContainer.debug.write_debug("URL: " + url);
                DebugContainer.debug.write_debug("JSON: " + json);


                string json_result = "";

                using (var client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    json_result = client.UploadString(url, "PUT", json);

                    DebugContainer.debug.write_debug("JSON result: " + json_result);
                    json_reponse = json_result;

                    return true;
                }
            }
            catch (Exception ex)
            {

                // Must come before the loop below, which walks ex down to null. The object is
                // built only for its constructor.
                new Rollbar(ex, "Jalmetec Updater - JSON Helper PUT Error", "");

                DebugContainer.debug.write_debug("ERROR PUT'ing to: " + url);
                
                while (ex != null)
                {
                    DebugContainer.debug.write_debug(ex.Message);
                    ex = ex.InnerException;
                }

                return false;


            }

        }


        /// <summary>
        /// Reads a top-level value, or with sub a value one level down, from json_reponse and
        /// returns it as a string. A parse or conversion exception yields an empty string. With no
        /// sub, a missing key yields null instead, because casting a missing token gives null. With
        /// a sub, a missing section throws on the second lookup and so yields an empty string.
        /// </summary>
        public string parse_string(string section, string sub = "")
        {

            JObject json;

            try
            {
                json = JObject.Parse(json_reponse);

                if (sub == "")
                {
                    string temp = (string)json[section];


                    DebugContainer.debug.write_debug(section + ": " + temp);


                    return temp;

                }

                else
                {
                    string temp = (string)json[section][sub];


                    // Only the section name is logged, not sub.
                    DebugContainer.debug.write_debug(section + ": " + temp);


                    return temp;

                }

            }
            catch (Exception ex)
            {
                new Rollbar(ex, "Jalmetec Updater - JSON Helper Parse Error", "");
                return "";
            }

        }

        /// <summary>
        /// Posts a metric event to the base URL plus /device_api/metric. param is a flat list of
        /// alternating keys and values. For ["os","win","ver"] the loop runs only at i=0, giving
        /// {"os":"win"}, and the unpaired trailing element is dropped. An empty array adds nothing,
        /// and a repeated key keeps its last value. Errors are logged and reported but never
        /// returned to the caller.
        /// </summary>
        public void post_metric(string mixpanel_url, string uuid, string name, string[] param)
        {


            string full_url = mixpanel_url + "/device_api/metric";

            try
            {
                string json_result = "";


                JObject metric_event = new JObject();
                JObject event_param = new JObject();

                metric_event["device_uuid"] = uuid;
                metric_event["event_name"] = name;

                for (int i = 0; i <= param.Length - 2; i += 2)
                {
                    event_param[param[i]] = param[i+1];
                }


                // Sends event_params as a JSON string rather than a nested object, with its line
                // breaks removed.
                metric_event["event_params"] = event_param.ToString().Replace("\n", "").Replace("\r", "");

                string metric_json = metric_event.ToString();
                Console.WriteLine(metric_json);
                
                using (var client = new WebClient())
                {

                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    json_result = client.UploadString(full_url, "POST", metric_json);


                    var response_headers = client.ResponseHeaders;

                    System.Console.WriteLine("\nDisplaying the response headers\n");

                    // Logs only the header named Status, if the response has one.
                    for (int i = 0; i < response_headers.Count; ++i)
                        if (response_headers.GetKey(i) == "Status")
                        {
                            DebugContainer.debug.write_debug("\t" + response_headers.GetKey(i) + " = " + response_headers.Get(i));
                        }


                    json_reponse = json_result;

                }
            }
            catch (Exception ex)
            {
                DebugContainer.debug.write_debug("ERROR posting to: " + full_url);

                new Rollbar(ex, "Jalmetec Updater - Mixpanel Post Error", "");
                
                while (ex != null)
                {
                    DebugContainer.debug.write_debug(ex.Message);
                    ex = ex.InnerException;
                }



            }

        }


        /// <summary>
        /// Lets a caller put text into json_reponse directly, so parse_string can read it without a
        /// request.
        /// </summary>
        public void set_response(string msg)
        {
            json_reponse = msg;
        }

        /// <summary>
        /// Returns a one-property JSON object: section "status" with value "ok" gives {"status":
        /// "ok"}.
        /// </summary>
        public string build_string(string section, string value)
        {
            JObject json = new JObject();

            json[section] = value;
            


            return json.ToString();
            
        }
        

        /// <summary>
        /// Builds a customer request body. With trigger 5 it includes "device_alert_id": 5; with
        /// trigger 0 that key is absent.
        /// </summary>
        public string build_request_string(string uuid, int trigger, string name, string email, string phone, string msg)
        {
            JObject json = new JObject();

            json["device_uuid"] = uuid;
            json["customer_name"] = name;
            json["customer_phone_number"] = phone;
            json["customer_email"] = email;
            json["message"] = msg;

            // prevention against 0 being pushed through
            if (trigger != 0)
            {
                json["device_alert_id"] = trigger;
            }


            return json.ToString();

        }

        /// <summary>
        /// Builds a body holding the device id, the trigger name and a description.
        /// </summary>
        public string build_trigger_string(string uuid, string trigger_name, string message)
        {
            JObject json = new JObject();

            json["device_uuid"] = uuid;
            json["trigger"] = trigger_name;
            json["description"] = message;

            return json.ToString();

        }

        /// <summary>
        /// Follows the same flow as http_put but sends the body with POST, storing the reply in
        /// json_reponse on success.
        /// </summary>
        public bool get_json_response(string url, string json)
        {

            try
            {



                DebugContainer.debug.write_debug("URL: " + url);
                DebugContainer.debug.write_debug("JSON: " + json);

               
                string json_result = "";

                using (var client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    json_result = client.UploadString(url, "POST", json);

                    DebugContainer.debug.write_debug("JSON result: " + json_result);
                    json_reponse = json_result;

                    return true;
                }
            }
            catch (Exception ex)
            {
                DebugContainer.debug.write_debug("ERROR posting to: " + url);

                new Rollbar(ex, "Jalmetec Updater - JSON Helper POST Error", "");

                while (ex != null)
                {
                    DebugContainer.debug.write_debug(ex.Message);
                    ex = ex.InnerException;
                }


                return false;
            }

            
        }

        public bool https_get(string url, string param)
        {
            try
            {

                if(param != "")
                {
                    param = "?" + param;
                }

                
                DebugContainer.debug.write_debug("Starting HTTP GET");
                DebugContainer.debug.write_debug("URL: " + url + param);

                string result = "";

                using (var client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";

                    result = client.DownloadString(url + param);

                    DebugContainer.debug.write_debug("GET result: " + result);
                    json_reponse = result;

                    return true;
                }
            }
            catch (Exception ex)
            {

                DebugContainer.debug.write_debug("ERROR posting to: " + url);

                new Rollbar(ex, "Jalmetec Updater - JSON Helper GET Error", "");

                while (ex != null)
                {
                    DebugContainer.debug.write_debug(ex.Message);
                    ex = ex.InnerException;
                }



                return false;
            }

        }
        


    }
}
