/*
 * Resolves the key and secret for an S3 provider. It tries three sources in order: environment
 * variables, then a per-provider cache file in the user's application-data folder, then a remote
 * credential service. The service response and the cache file hold the same text, which
 * DeEncriptarDefault turns into JSON that Newtonsoft.Json maps onto Key and Secret. A download
 * refills the cache, so later calls read the file instead of the network. The delete, download and
 * upload classes call GetCredenciales while building their clients.
 */
using LibRAM22;
using Newtonsoft.Json;
using System;
using System.IO;

namespace GartaLix
{

  public class clsCredencialesS3
  {
    public string Key { get; set; }
    public string Secret { get; set; }
    /// <summary>
    /// URL_CREDENCIALES overrides the built-in base. The endpoint names below are appended straight
    /// after it, so the base must end with a slash.
    /// </summary>
    private static string urlBase => Environment.GetEnvironmentVariable("URL_CREDENCIALES") ?? @"https://credentials-service.example/credenciales/";

    public static clsCredencialesS3 GetCredenciales(ProveedorS3 provider, bool rewrite = false)
    {
      var respuestaCifrada = "";

      try
      {
        clsCredencialesS3 res = new clsCredencialesS3();

        // When both CLAVE_S3 and SECRET_S3 are non-empty they are used for every provider, and
        // neither the cache file nor the service is touched.
        var claveS3 = Environment.GetEnvironmentVariable("CLAVE_S3");
        var secretS3 = Environment.GetEnvironmentVariable("SECRET_S3");

        if ((!string.IsNullOrEmpty(secretS3)) && (!string.IsNullOrEmpty(claveS3)))
        {
          res.Secret = secretS3;
          res.Key = claveS3;

          return res;
        }

        var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "llaves-aws.json");

        Console.WriteLine(filePath);
        var uri = urlBase;
        Console.WriteLine(uri);

        // The defaults fit AmazonAWS. Each provider gets its own cache file, so one provider's
        // keys never overwrite another's. For example, Wasabi appends GetWasabi with a fresh token
        // and uses llaves-was.json.
        if (provider == ProveedorS3.AmazonAWS)
        {
          uri = urlBase + "GetAWS?Token=" + Tokens.GenerateTokenBasico();
        }

        if (provider == ProveedorS3.Wasabi)
        {
          uri = urlBase + "GetWasabi?Token=" + Tokens.GenerateTokenBasico();
          filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "llaves-was.json");
        }

        if (provider == ProveedorS3.Oracle)
        {
          uri = urlBase + "GetOracle?Token=" + Tokens.GenerateTokenBasico();
          filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "llaves-orc.json");
        }

        // rewrite = true skips the cache and forces a download that replaces the file.
        if ((File.Exists(filePath)) & (rewrite == false))
        {
          respuestaCifrada = File.ReadAllText(filePath).DeEncriptarDefault();

          res = JsonConvert.DeserializeObject<clsCredencialesS3>(respuestaCifrada);

          return res;
        }

        respuestaCifrada = new RAMWebClient().DownloadStringAsync(uri).Result;

        res = JsonConvert.DeserializeObject<clsCredencialesS3>(respuestaCifrada.DeEncriptarDefault());

        // The file stores the response as received, before DeEncriptarDefault, which is why the
        // cache branch applies DeEncriptarDefault when it reads the file.
        File.WriteAllText(filePath, respuestaCifrada);

        return res;
      }
      catch (Exception ex)
      {
        // Errors are logged and rethrown, so the constructors that call this fail as well.
        Console.WriteLine("Error en la obtencion de credenciales de S3 {0}", ex.Message);

        throw;
      }
    }

  }

}
