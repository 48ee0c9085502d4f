/*
 * Uploads, lists and checks objects in one bucket on the chosen S3 provider. Init runs from the
 * parameterised constructor, or must be called directly after the empty one. It fetches
 * credentials, builds the client and sets domainResponse, the prefix every successful upload puts
 * before the key to form the URL it returns. Upload methods catch their errors and return "Error:"
 * plus the message, so callers must check for that prefix. The listing methods let exceptions
 * through.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.S3.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace GartaLix
{
  public class clsUploadCloud
  {

    private IAmazonS3 s3Client;
    private string keyAWS;
    private string secretAWS;
    private string Bucket;
    private ProveedorS3 Proveedor;
    private string domainResponse;

    public static string VersionLib = "2.2";

    /// <summary>
    /// Leaves every field unset, so Init must run before any other member; otherwise the client
    /// calls hit a null s3Client.
    /// </summary>
    public clsUploadCloud()
    {

    }

    public clsUploadCloud(ProveedorS3 _Proveedor, string _Bucket, S3Zone zona = S3Zone.East2)
    {
      this.Init(_Proveedor, _Bucket, zona);
    }

    public void Init(ProveedorS3 _Proveedor, string _Bucket, S3Zone zona = S3Zone.East2)
    {
      try
      {
        Proveedor = _Proveedor;
        Bucket = _Bucket;

        var credenciales = GartaLix.clsCredencialesS3.GetCredenciales(_Proveedor);
        this.keyAWS = credenciales.Key;
        this.secretAWS = credenciales.Secret;

        domainResponse = "https://s3.wasabisys.com/" + Bucket + @"/";

        // The Wasabi-style config starts with a 30-minute timeout. East2 selects the us-east-2
        // host, East1 keeps the generic one, and a set AWS_ENDPOINT_URL_S3 replaces either.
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

        // AmazonAWS and Oracle replace that client with a region-endpoint one (USEast2, or USEast1
        // for East1), so the timeout and the environment override reach only Wasabi.
        if (Proveedor == ProveedorS3.AmazonAWS)
        {
          s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast2);

          if (zona == S3Zone.East1)
          {
            s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast1);
          }

          // The bucket name becomes the first label of the host.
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
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Lists every key that starts with KeyNameFull, page by page, and copies each into the same
    /// object, so the last listed key wins. Because S3 lists keys in ascending order, with "a.txt"
    /// and "a.txt.bak" present the result describes "a.txt.bak". With no match, the fields keep
    /// their defaults (null KeyName, Size 0).
    /// </summary>
    public clsS3FileInfo GetFileInfo(string KeyNameFull)
    {
      clsS3FileInfo res = new clsS3FileInfo();

      ListObjectsRequest request = new ListObjectsRequest
      {
        BucketName = Bucket,
        Prefix = KeyNameFull
      };

      do
      {
        ListObjectsResponse response = s3Client.ListObjectsAsync(request).Result;

        // Process response.
        foreach (S3Object entry in response.S3Objects)
        {
          res.KeyName = entry.Key;
          res.LastModified = entry.LastModified;
          res.Size = entry.Size;
          res.StorageClass = entry.StorageClass.ToString();

        }

        // If response is truncated, set the marker to get the next 
        // set of keys.
        if (response.IsTruncated)
        {
          // The next page resumes after NextMarker; setting request to null ends the loop.
          request.Marker = response.NextMarker;
        }
        else
        {
          request = null;
        }
      } while (request != null);

      return res;
    }

    /// <summary>
    /// Uses the same paging loop but returns one clsS3FileInfo per object. The default empty prefix
    /// lists the whole bucket, which can mean many blocking requests.
    /// </summary>
    public List<clsS3FileInfo> GetListFileInfo(string Prefijo = "")
    {

      List<clsS3FileInfo> res = new List<clsS3FileInfo>();

      ListObjectsRequest request = new ListObjectsRequest
      {
        BucketName = Bucket,
        Prefix = Prefijo
      };

      do
      {
        ListObjectsResponse response = s3Client.ListObjectsAsync(request).Result;

        // Process response.
        foreach (S3Object entry in response.S3Objects)
        {
          var f = new clsS3FileInfo();
          f.KeyName = entry.Key;
          f.LastModified = entry.LastModified;
          f.Size = entry.Size;
          f.StorageClass = entry.StorageClass.ToString();

          res.Add(f);

        }

        // If response is truncated, set the marker to get the next 
        // set of keys.
        if (response.IsTruncated)
        {
          request.Marker = response.NextMarker;
        }
        else
        {
          request = null;
        }
      } while (request != null);

      return res;
    }

    /// <summary>
    /// Checks any bucket name using this client's credentials, not just the configured Bucket.
    /// </summary>
    public async Task<bool> ExisteBucket(string BucketName)
    {
      return await s3Client.DoesS3BucketExistAsync(BucketName);
    }

    /// <summary>
    /// Requests only bytes 0 to 10, so the object is confirmed readable without fetching all of it.
    /// Any exception gives false, whether from a missing key, denied access or a network error.
    /// </summary>
    public async Task<bool> ExisteFile(string BucketName, string KeyName)
    {
      try
      {
        var request = new GetObjectRequest();
        request.BucketName = BucketName;
        request.Key = KeyName;
        request.ByteRange = new ByteRange(0, 10);

        using (var respuesta = await s3Client.GetObjectAsync(request))
        {
          return true;
        }
      }
      catch (Exception)
      {
        return false;
      }

    }

    /// <summary>
    /// Uploads under Key exactly as given. Reading info.Length makes a missing file fail early,
    /// which ends in the "Error:" result. A two-argument call, or one whose third argument is a
    /// bool, binds to this overload, since C# prefers the candidate needing no default values.
    /// </summary>
    public string UploadFile(string FileToUpload, string Key, bool isPublic = true)
    {
      try
      {
        FileInfo info = new FileInfo(FileToUpload);

        Console.WriteLine(string.Format("El tamano del archivo {0}", info.Length));

        TransferUtility utility = new TransferUtility(s3Client);


        // 6291456 is 6 × 1024 × 1024 bytes. Objects start as AuthenticatedRead and become
        // PublicRead only when isPublic is true.
        TransferUtilityUploadRequest request = new TransferUtilityUploadRequest()
        {
          BucketName = Bucket,
          FilePath = FileToUpload,
          PartSize = 6291456, // 6 MB.
          Key = Key,
          CannedACL = S3CannedACL.AuthenticatedRead
        };
        if (isPublic)
        {
          request.CannedACL = S3CannedACL.PublicRead;
        }

        utility.Upload(request);

        return domainResponse + Key;
      }
      catch (Exception ex)
      {
        Console.WriteLine("No puedo cargar la imagen a {1} {0}", ex.Message, Proveedor.ToString());

        Console.WriteLine(keyAWS);


        return "Error:" + ex.Message;
      }
    }

    /// <summary>
    /// Builds the key from a folder and a file name. For example, DirectoryAWS "img" becomes
    /// "img/", and a local photo.jpg gives "img/photo.jpg". With FileNewName " a.png " the key
    /// becomes "img/a.png". S3 errors and other errors are logged separately but both return
    /// "Error:" text.
    /// </summary>
    public string UploadFile(string FileToUpload, string DirectoryAWS, string FileNewName = "", bool isPublic = true, S3StorageClass StorageType = null)
    {
      Console.WriteLine("Iniciamos");

      try
      {

        Console.WriteLine("Key " + keyAWS);

        // Create a FileInfo object.
        FileInfo info = new FileInfo(FileToUpload);

        // Do a little string thing to get the key
        // of the file.  We'll use the filename (substring
        // after the last occurrance of "\"), but you could
        // just as easily upload to a folder by making the
        // key equal to foldername + "/" + file name
        if (!DirectoryAWS.EndsWith("/"))
        {
          DirectoryAWS += "/";
        }
        // Both "" and "/" end up here, as "" first gains a slash, so the key is just the file
        // name.
        if (DirectoryAWS == "/")
        {
          DirectoryAWS = "";
        }

        var Subpath = DirectoryAWS + info.Name;

        if (!string.IsNullOrEmpty(FileNewName))
        {
          Subpath = DirectoryAWS.Trim() + FileNewName.Trim();
        }

        TransferUtility utility = new TransferUtility(s3Client);

        TransferUtilityUploadRequest request = new TransferUtilityUploadRequest()
        {
          BucketName = Bucket,
          FilePath = FileToUpload,
          PartSize = 6291456, // 6 MB.
          Key = Subpath,
          CannedACL = S3CannedACL.AuthenticatedRead
        };

        if (isPublic)
        {
          request.CannedACL = S3CannedACL.PublicRead;
        }

        // When StorageType is null, the request's storage class is left unset.
        if (StorageType != null)
        {
          request.StorageClass = StorageType;
        }

        utility.Upload(request);

        return domainResponse + Subpath;
      }
      catch (AmazonS3Exception amazonS3Exception)
      {
        Console.WriteLine("Error en S3");
        Console.WriteLine(amazonS3Exception.Message);

        return "Error:" + amazonS3Exception.Message;
      }
      catch (Exception ex)
      {

        Console.WriteLine("No puedo cargar la imagen a Wasabi {0}", ex.Message);

        return "Error:" + ex.Message;
      }
    }

    /// <summary>
    /// With an empty or "/" DirectoryAWS, the key is the trimmed FileNewName alone. Otherwise it is
    /// the trimmed folder, a slash and the trimmed name; for example, " docs " and "a.pdf" give
    /// "docs/a.pdf".
    /// </summary>
    public string UploadFile(Stream stream, string DirectoryAWS, string FileNewName, bool isPublic = true)
    {
      try
      {
        var Subpath = "";

        if (DirectoryAWS == "/" || string.IsNullOrEmpty(DirectoryAWS))
        {
          DirectoryAWS = "";
          Subpath = FileNewName.Trim();
        }
        else
        {
          Subpath = DirectoryAWS.Trim() + "/" + FileNewName.Trim();
        }

        if (DirectoryAWS == "")
        {
          Subpath = FileNewName.Trim();
        }


        TransferUtility utility = new TransferUtility(s3Client);
        TransferUtilityUploadRequest request = new TransferUtilityUploadRequest()
        {
          BucketName = Bucket,
          InputStream = stream,
          PartSize = 6291456, 
          Key = Subpath,
          CannedACL = S3CannedACL.AuthenticatedRead
        };

        if (isPublic)
        {
          request.CannedACL = S3CannedACL.PublicRead;
        }

        utility.Upload(request);

        return domainResponse + Subpath;
      }
      catch (Exception ex)
      {

        Console.WriteLine("No puedo cargar la imagen a Wasabi {0}", ex.Message);

        Console.WriteLine(keyAWS);

        return "Error:" + ex.Message;
      }
    }

    /// <summary>
    /// Sends Text as a UTF-8 object. The key always joins the parts with a slash, so "logs" and
    /// "a.txt" give "logs/a.txt", and an empty folder gives "/a.txt". A null folder or file name
    /// throws inside the try and returns "Error:" text.
    /// </summary>
    public string UploadText(string Text, string DirectoryAWS, string FileName, bool isPublic = true)
    {
      try
      {

        var stream = GenerateStreamFromString(Text);
        var Subpath = DirectoryAWS.Trim() + "/" + FileName.Trim();

        TransferUtility utility = new TransferUtility(s3Client);

        TransferUtilityUploadRequest request = new TransferUtilityUploadRequest()
        {
          BucketName = Bucket,
          InputStream = stream,
          PartSize = 6291456, // 6 MB.
          Key = Subpath,
          CannedACL = S3CannedACL.AuthenticatedRead
        };

        if (isPublic)
        {
          request.CannedACL = S3CannedACL.PublicRead;
        }

        utility.Upload(request);

        return domainResponse + Subpath;
      }
      catch (Exception ex)
      {

        Console.WriteLine("No puedo cargar la imagen a la nube {0}", ex.Message);

        Console.WriteLine(keyAWS);

        return "Error:" + ex.Message;
      }
    }

    /// <summary>
    /// A null value yields an empty stream rather than an exception.
    /// </summary>
    public MemoryStream GenerateStreamFromString(string value)
    {
      return new MemoryStream(UTF8Encoding.UTF8.GetBytes(value ?? ""));
    }

    /// <summary>
    /// Uploads through the low-level multipart calls, in 5 MiB parts numbered from 1. The initiate
    /// call runs outside the try, so if it fails the caller gets an exception instead of an
    /// "Error:" string.
    /// </summary>
    public async Task<string> UploadFileMultipart(string FileToUpload, string KeyName, bool isPublic = true)
    {
      Console.WriteLine("");

      List<UploadPartResponse> uploadResponses = new List<UploadPartResponse>();

      InitiateMultipartUploadRequest initiateRequest = new InitiateMultipartUploadRequest
      {
        BucketName = Bucket,
        Key = KeyName
      };

      InitiateMultipartUploadResponse initResponse = await s3Client.InitiateMultipartUploadAsync(initiateRequest);

      long contentLength = new FileInfo(FileToUpload).Length;
      long partSize = 5 * (long)Math.Pow(2, 20); // 5 MB

      try
      {
        long filePosition = 0;

        // For a 12 MiB file, parts 1 to 3 start at 0, 5 and 10 MiB, the last holding the remaining
        // 2 MiB. The progress line shows 0%, 41% and 83%. A zero-length file uploads no parts
        // before the completion request.
        for (int i = 1; filePosition < contentLength; i++)
        {
          UploadPartRequest uploadRequest = new UploadPartRequest
          {
            BucketName = Bucket,
            Key = KeyName,
            UploadId = initResponse.UploadId,
            PartNumber = i,
            PartSize = partSize,
            FilePosition = filePosition,
            FilePath = FileToUpload
          };

          Console.Write(string.Format("\r{0}%", filePosition * 100 / contentLength));

          // Upload part and add response to our list.
          uploadResponses.Add(await s3Client.UploadPartAsync(uploadRequest));

          filePosition += partSize;
        }

        // Setup to complete the upload.
        CompleteMultipartUploadRequest completeRequest = new CompleteMultipartUploadRequest
        {
          BucketName = Bucket,
          Key = KeyName,
          UploadId = initResponse.UploadId
        };
        // Completion needs each part's number and ETag, which are taken from the collected
        // responses.
        completeRequest.AddPartETags(uploadResponses);

        // Complete the upload.
        CompleteMultipartUploadResponse completeUploadResponse =
            await s3Client.CompleteMultipartUploadAsync(completeRequest);

        // The initiate request sets no ACL, so public access is granted by a separate PutACL once
        // the object exists.
        if (isPublic)
        {
          PutACLRequest p = new PutACLRequest();
          p.BucketName = Bucket;
          p.Key = KeyName;
          p.CannedACL = S3CannedACL.PublicRead;

          await s3Client.PutACLAsync(p);
        }

        Console.WriteLine("");

        return domainResponse + KeyName;
      }
      catch (Exception exception)
      {
        Console.WriteLine("");

        Console.WriteLine("An AmazonS3Exception was thrown: {0}", exception.Message);

        // Abort the upload.
        AbortMultipartUploadRequest abortMPURequest = new AbortMultipartUploadRequest
        {
          BucketName = Bucket,
          Key = KeyName,
          UploadId = initResponse.UploadId
        };
        // Aborting discards the parts already stored under this UploadId. If the abort itself
        // fails, that exception escapes.
        await s3Client.AbortMultipartUploadAsync(abortMPURequest);

        return "Error: " + exception.Message;
      }

    }

    /// <summary>
    /// Prints transferred and total bytes with the current culture's group separators, for example
    /// 1,048,576/5,242,880.
    /// </summary>
    public static void UploadPartProgressEventCallback(object sender, StreamTransferProgressArgs e)
    {
      // Process event. 
      Console.WriteLine("{0}/{1}", e.TransferredBytes.ToString("N0"), e.TotalBytes.ToString("N0"));
    }

  }
}
