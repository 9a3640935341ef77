// Stand-in for the game's achievement server, the TorreRa listings API and the IPFS gateways.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace WebServers
{
    public record Listing(string BudId, long Amount, string Owner, long Slot);

    public partial class StandInServers
    {
        private readonly HashSet<(string Number, string Achievement)> minted = new HashSet<(string, string)>();

        private object Achievements(string route, string path, HttpListenerContext context)
        {
            if (route.StartsWith("GET /alreadyminted/"))
            {
                string number = Uri.UnescapeDataString(path.Substring("/alreadyminted/".Length));
                return new { alreadyMinted = minted.Any(m => m.Number == number) };
            }
            if (route != "POST /submit")
            {
                return null;
            }
            Dictionary<string, string> body = ReadBody(context);
            if (body == null)
            {
                return new { error = "request body is not a JSON object" };
            }
            if (Get(body, "secret_key") != settings.AchievementKey)
            {
                return new { error = "invalid secret key" };
            }
            (string, string) pair = (Get(body, "number") ?? "", Get(body, "achievement") ?? "");
            if (!minted.Add(pair))
            {
                return new { error = "achievement already minted" };
            }
            return new { txHash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Get(body, "tx") ?? ""))) };
        }

        private object Listings()
        {
            string file = Path.Combine(settingsFolder, settings.ListingsFile);
            List<Listing> listings = JsonSerializer.Deserialize<List<Listing>>(File.ReadAllText(file), JsonOptions) ?? new List<Listing>();
            return new { totalAmount = listings.Sum(l => l.Amount), totalListings = listings.Count, listings };
        }

        private void ServeIpfs(HttpListenerContext context, string route)
        {
            if (!route.StartsWith("GET /ipfs/"))
            {
                Send(context, 404, new { error = "No route " + route + " on an IPFS gateway" });
                return;
            }
            string name = Uri.UnescapeDataString(route.Substring("GET /ipfs/".Length));
            // A name holding a slash gets 400 in this stub, so only single files straight inside
            // the IPFS folder can be fetched; public IPFS gateways also resolve paths below a
            // content identifier, such as /ipfs/<cid>/file.
            if (name.Length == 0 || name.Contains('/') || name.Contains('\\') || name.Contains(".."))
            {
                Send(context, 400, new { error = "invalid IPFS name " + name });
                return;
            }
            string file = Path.Combine(settingsFolder, settings.IpfsFolder, name);
            if (!File.Exists(file))
            {
                Send(context, 404, new { error = "IPFS file " + name + " not found" });
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            // Only the PNG signature sets a type in this stub, and every other file goes out as
            // application/octet-stream; public IPFS gateways detect other content types too.
            bool png = bytes.Length > 4 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
            SendBytes(context, 200, png ? "image/png" : "application/octet-stream", bytes);
        }
    }
}
