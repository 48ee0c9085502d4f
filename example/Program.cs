using System;
using System.IO;
using System.Linq;

namespace GartaLix.Ejemplo
{
  /// <summary>
  /// Uso: PROVEEDOR BUCKET ARCHIVO. Sube el archivo a "ejemplo/", lista el bucket, muestra la info de
  /// la clave nueva, la descarga para comparar los bytes y la borra.
  /// </summary>
  public class Program
  {
    public static void Main(string[] args)
    {
      var proveedor = (ProveedorS3)Enum.Parse(typeof(ProveedorS3), args[0]);
      var key = "ejemplo/" + Path.GetFileName(args[2]);

      var subidor = new clsUploadCloud(proveedor, args[1]);
      Console.WriteLine("Direccion: " + subidor.UploadFile(args[2], "ejemplo", ""));

      foreach (var f in subidor.GetListFileInfo())
      {
        Console.WriteLine("Lista: {0} {1} {2}", f.KeyName, f.Size, f.StorageClass);
      }

      var info = subidor.GetFileInfo(key);
      Console.WriteLine("Info: {0} {1} {2} {3}", info.KeyName, info.Size, info.LastModified, info.StorageClass);

      var copia = Path.GetTempFileName();
      new clsDownloadCloud(proveedor, args[1]).Download(key, copia);
      Console.WriteLine(File.ReadAllBytes(copia).SequenceEqual(File.ReadAllBytes(args[2])) ? "Descarga: coincide" : "Descarga: no coincide");

      Console.WriteLine("Borrado: " + new clsDeleteFile(proveedor, args[1]).Delete(key).Result);
    }
  }
}
