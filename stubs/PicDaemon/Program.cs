// Stand-in for the PIC licence daemon that the hosted service's PicProtection asks on http://127.0.0.1:28936
// (/verify?challenge=…, /eeprom/read?bank=…, /eeprom/write?bank=…&value=…). There is no PIC dongle here: every request is
// refused with 503 and {"error":"no dongle"}, so PicProtection reports no licence. It never answers a challenge and never
// stores EEPROM data.
using System.Net;
using System.Text;

var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:28936/";
using var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"PIC daemon stand-in on {prefix}: no dongle, every request is refused");

var body = Encoding.UTF8.GetBytes("{\"error\":\"no dongle\"}");
while (listener.IsListening)
{
    var context = await listener.GetContextAsync();
    context.Response.StatusCode = (int)HttpStatusCode.ServiceUnavailable;
    context.Response.ContentType = "application/json";
    context.Response.ContentLength64 = body.Length;
    await context.Response.OutputStream.WriteAsync(body);
    context.Response.Close();
}
