// Stand-in for the Captain's Crew Harbor server (its sign-in and clip service), not the real
// Harbor: it pairs devices, approves codes on its own page and signs clips in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

public static class HarborStandIn
{
    private sealed class Device{public string Secret="";public string UserCode="";public string? PairingSecret;}

    public static WebApplication Build(string[] args)
    {
        var builder=WebApplication.CreateBuilder(args);
        if(builder.Configuration["urls"] is null) builder.WebHost.UseUrls("http://127.0.0.1:5075");
        var app=builder.Build();
        var live=app.Configuration.GetValue("Live",true);
        var latest=app.Configuration["LatestVersion"]??"1.0.0";
        var devices=new ConcurrentDictionary<string,Device>();
        static string Random(int bytes)=>Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        string Base(HttpRequest request)=>$"{request.Scheme}://{request.Host}";
        const string api="/wp-json/harbor/v4/deckhand/";

        bool Signed(HttpRequest request,string body)
        {
            var signature=request.Headers["X-Deckhand-Signature"].ToString();
            var payload=Encoding.UTF8.GetBytes(request.Headers["X-Deckhand-Timestamp"]+"."+body);
            return devices.Values.Any(d=>d.PairingSecret!=null && Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(d.PairingSecret),payload)).Equals(signature,StringComparison.OrdinalIgnoreCase));
        }

        app.MapPost(api+"pair/start",(HttpRequest request)=>
        {
            var id=Random(8);
            var device=devices[id]=new Device{Secret=Random(16),UserCode=Random(3).ToUpperInvariant()};
            return Results.Json(new{success=true,device_id=id,device_secret=device.Secret,user_code=device.UserCode,verification_url=$"{Base(request)}/approve?code={device.UserCode}"});
        });

        app.MapGet("/approve",(string code)=>
        {
            var device=devices.Values.FirstOrDefault(d=>d.UserCode==code);
            if(device==null) return Results.NotFound("Unknown code.");
            device.PairingSecret??=Random(32);
            return Results.Text($"Code {code} approved. You can return to Deckhand.");
        });

        app.MapGet(api+"pair/status/{id}",(string id,string? device_secret,HttpRequest request)=>
        {
            if(!devices.TryGetValue(id,out var device) || device.Secret!=device_secret) return Results.NotFound(new{error="Unknown device."});
            if(device.PairingSecret==null) return Results.Json(new{status="pending"});
            return Results.Json(new{status="approved",harbor_name="Harbor stand-in",resident_name="Resident",clip_endpoint=Base(request)+api+"clip",status_endpoint=Base(request)+api+"status",pairing_secret=device.PairingSecret});
        });

        app.MapPost(api+"clip",async(HttpRequest request)=>
        {
            if(!Signed(request,await new StreamReader(request.Body).ReadToEndAsync())) return Results.Json(new{error="The signature does not match a paired Deckhand."},statusCode:401);
            if(!live) return Results.Json(new{error="Channel is not live."},statusCode:409);
            return Results.Json(new{clip=new{id=Random(10)}});
        });

        app.MapGet(api+"status",(HttpRequest request)=>Signed(request,"")
            ?Results.Json(new{success=true,live,message=live?"The channel is live.":"The channel is offline."})
            :Results.Json(new{error="The signature does not match a paired Deckhand."},statusCode:401));

        app.MapGet(api+"version",(HttpRequest request)=>Results.Json(new{version=latest,download_url=$"{Base(request)}/download/{latest}"}));
        return app;
    }
}
