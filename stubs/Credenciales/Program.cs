// Stand-in for the remote credentials service that clsCredencialesS3 calls: answers GET
// /credenciales/GetAWS, GetWasabi and GetOracle?Token=… with that provider's {"Key","Secret"} from
// appsettings.json, encrypted with AES-CBC under LlaveDefault (base64 of IV + cipher text), the
// form that the LibRAM22 replacement's DeEncriptarDefault reads. A token that GenerateTokenBasico
// did not make gets 401, any other path 404.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

var app = WebApplication.Create(args);
var llave = Encoding.UTF8.GetBytes(app.Configuration["LlaveDefault"]!);

app.MapGet("/credenciales/Get{proveedor}", (string proveedor, string? Token) =>
{
  var datos = app.Configuration.GetSection("Proveedores:" + proveedor);
  if (!datos.Exists())
  {
    return Results.NotFound();
  }

  var partes = (Token ?? "").Split('-');
  if (partes.Length != 2 || partes[1] != Convert.ToHexString(HMACSHA256.HashData(llave, Encoding.UTF8.GetBytes(partes[0]))))
  {
    return Results.Unauthorized();
  }

  using var aes = Aes.Create();
  aes.Key = llave;
  var texto = JsonSerializer.Serialize(new { Key = datos["Key"], Secret = datos["Secret"] });

  return Results.Text(Convert.ToBase64String([.. aes.IV, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(texto), aes.IV)]));
});

app.Run();
