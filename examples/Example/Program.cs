// Example: the library's own calls against the stand-in server (stubs/StubServer), whose address
// is the argument. Set ROLLBAR_ACCESS_TOKEN and ROLLBAR_ENDPOINT to see the failed call reported.
using System;
using System.Threading;

using telmeria;

string url = args.Length > 0 ? args[0].TrimEnd('/') : "http://127.0.0.1:5080";
JSON_helper helper = new JSON_helper();

helper.get_json_response(url + "/trigger", helper.build_trigger_string("device-1", "door_open", "Front door opened"));
Console.WriteLine("POST reply, trigger: " + helper.parse_string("trigger"));

helper.http_put(url + "/request", helper.build_request_string("device-1", 3, "Ann", "ann@example.com", "555-0100", "Please call"));
Console.WriteLine("PUT reply, customer_name: " + helper.parse_string("customer_name"));

helper.https_get(url + "/status", "state=ready");
Console.WriteLine("GET reply, state: " + helper.parse_string("state"));

helper.post_metric(url, "device-1", "example_run", new[] { "step", "metric" });

Console.WriteLine("PUT to a closed port returned: " + helper.http_put("http://127.0.0.1:1/closed", "{}"));

// Rollbar sends its item in the background: let it go before the process ends.
Thread.Sleep(3000);
