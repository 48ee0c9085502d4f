/*
 * Deletes single objects from one bucket on the chosen S3 provider. The constructor fetches
 * credentials through clsCredencialesS3 and builds one client that every Delete call reuses.
 * Delete reports its outcome as a string instead of throwing.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Threading.Tasks;

namespace GartaLix
{
    public class clsDeleteFile
    {
        private IAmazonS3 s3Client;
        private string keyAWS;
        private string secretAWS;
        private string Bucket;
        private ProveedorS3 Proveedor;
        private string domainResponse;
        public static string VersionLib = "2.3";

    public clsDeleteFile(ProveedorS3 _Proveedor, string _Bucket, S3Zone zona = S3Zone.East2)
    {
      Proveedor = _Proveedor;
      Bucket = _Bucket;

      var credenciales = GartaLix.clsCredencialesS3.GetCredenciales(_Proveedor);
      this.keyAWS = credenciales.Key;
      this.secretAWS = credenciales.Secret;

      domainResponse = "https://s3.wasabisys.com/" + Bucket + @"/";

      // A Wasabi-style client is always built first, with a 30-minute timeout. East2 switches to
      // the us-east-2 host, East1 keeps the generic host, and AWS_ENDPOINT_URL_S3, when set,
      // replaces either.
      var configWasabi = new AmazonS3Config
      {
        ServiceURL = "https://s3.wasabisys.com",
        Timeout = TimeSpan.FromMinutes(30)
      };

      if (zona == S3Zone.East2)
      {
        configWasabi.ServiceURL = "https://s3.us-east-2.wasabisys.com";
      }
      configWasabi.ServiceURL = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") ?? configWasabi.ServiceURL;


      s3Client = new AmazonS3Client(keyAWS, secretAWS, configWasabi);

      // AmazonAWS and Oracle throw that client away for a region-endpoint one: USEast2, or USEast1
      // when zona is East1. The timeout and the environment override therefore only reach Wasabi.
      if (Proveedor == ProveedorS3.AmazonAWS)
      {
        s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast2);

        if (zona == S3Zone.East1)
        {
          s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast1);
        }

        domainResponse = "https://" + Bucket + ".s3.amazonaws.com/";
      }

      if (Proveedor == ProveedorS3.Oracle)
      {
        s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast2);

        if (zona == S3Zone.East1)
        {
          s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast1);
        }

        domainResponse = "https://objectstorage.us-ashburn-1.oraclecloud.com/n/YOUR_OCI_NAMESPACE/b/" + Bucket + @"/o/";
      }

    }

    /// <summary>
    /// Borra un archvio de S3
    /// </summary>
    public async Task<string> Delete(string key)
      {
        // Server-side S3 errors and any other exception are both logged and turned into "NOT OK".
        // Only a completed DeleteObjectAsync returns "OK".
        try
        {
          DeleteObjectRequest dor = new DeleteObjectRequest()
          {
            BucketName = Bucket,
            Key = key
          };

          Console.WriteLine("Deleting an object");
          await s3Client.DeleteObjectAsync(dor);

          return "OK";
        }
        catch (AmazonS3Exception ex)
        {
          Console.WriteLine("Error encountered on server. Message:'{0}' when deleting an object", ex.Message);

        }
        catch (Exception ex)
        {
          Console.WriteLine("Unknown encountered on server. Message:'{0}' when deleting an object", ex.Message);
        }

        return "NOT OK";
      }

  }
}
