// Replaces the maker's helper library LibRAM22, which is not here: only the three members that
// GartaLix calls, written from their callers. The credentials service stand-in (stubs/Credenciales)
// holds the same default key in its settings, to check the tokens and to encrypt its answers.
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace LibRAM22
{

  public static class Tokens
  {
    internal static readonly byte[] LlaveDefault = Encoding.UTF8.GetBytes("GartaLix-llave-por-defecto-32by!");

    /// <summary>
    /// A new nonce followed by its HMAC-SHA256 under the default key, in hex: URL-safe.
    /// </summary>
    public static string GenerateTokenBasico()
    {
      var nonce = Guid.NewGuid().ToString("N");

      using (var hmac = new HMACSHA256(LlaveDefault))
      {
        return nonce + "-" + BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(nonce))).Replace("-", "");
      }
    }
  }

  public static class Cadenas
  {
    /// <summary>
    /// Base64 of a 16-byte IV followed by the AES-CBC cipher text under the default key, to UTF-8 text.
    /// </summary>
    public static string DeEncriptarDefault(this string texto)
    {
      var datos = Convert.FromBase64String(texto);

      using (var aes = Aes.Create())
      {
        var iv = new byte[16];
        Array.Copy(datos, iv, 16);

        using (var descifrador = aes.CreateDecryptor(Tokens.LlaveDefault, iv))
        {
          return Encoding.UTF8.GetString(descifrador.TransformFinalBlock(datos, 16, datos.Length - 16));
        }
      }
    }
  }

  public class RAMWebClient
  {
    /// <summary>
    /// The body of a GET; a status that is not a success throws.
    /// </summary>
    public async Task<string> DownloadStringAsync(string url)
    {
      using (var cliente = new HttpClient())
      {
        var respuesta = await cliente.GetAsync(url).ConfigureAwait(false);
        respuesta.EnsureSuccessStatusCode();

        return await respuesta.Content.ReadAsStringAsync().ConfigureAwait(false);
      }
    }
  }

}
