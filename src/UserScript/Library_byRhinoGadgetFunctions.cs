/*
 * Loads the shared script library. LoadLibrary reads the encrypted "byRhinoGadgetFunctions" entry
 * from the "ScriptCode" resources, decrypts it with the same Rijndael settings the command classes
 * use, and runs it through RhinoApp.RunScript. CompilerPlugin.LoadLibraries calls it at the start
 * of each command run, behind a static flag, so it runs at most once.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Resources;
using System.Reflection;

namespace UserScript
{
  public class Library_byRhinoGadgetFunctions
  {
    public static void LoadLibrary()
    {

      string script;
      ResourceManager manager = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly() );
      script = manager.GetString("byRhinoGadgetFunctions");

      if (script == null)
      {
        Rhino.RhinoApp.WriteLine("The library code for byRhinoGadgetFunctions could not be retrieved from the plugin resources.");
        // LoadLibraries sets its flag before calling here, so after this early return the library
        // is never retried.
        return;
      }

      // Bad base64 or a key mismatch throws out of LoadLibrary and up through the command that
      // triggered it, with the flag already set.
      script = DecryptString(script);

      script = string.Format("-_RunScript ({0})", script);
      // The RunScript result is not checked, so a failed library run gives no message here.
      Rhino.RhinoApp.RunScript(script, false);
    }

    /// <summary>
    /// Decrypts the string using Rijndael symmetric key encryption.
    /// </summary>
    /// <param name="text">String to decrypt. Must be base64 encoded.</param>
    /// <returns>The decrypted string.</returns>
    private static string DecryptString(string text)
    {
      if (text == null) throw new ArgumentNullException("text");

      if (text.Length == 0) return string.Empty;

      byte[] buf = Convert.FromBase64String(text);

      // This must match the key used in the enryption.
      RijndaelManaged rijndael = new RijndaelManaged();
      rijndael.KeySize = 128;
      rijndael.BlockSize = 128;
      
      const string sharedSecret = "00000000-0000-0000-0000-000000000000";
      Guid guid = new Guid(sharedSecret); 
      rijndael.Key = guid.ToByteArray();
      rijndael.IV = guid.ToByteArray();
      rijndael.Mode = CipherMode.CBC;
      rijndael.Padding = PaddingMode.PKCS7;

      ICryptoTransform decryptor = rijndael.CreateDecryptor();
      byte[] result = decryptor.TransformFinalBlock(buf, 0, buf.Length);
      return Encoding.UTF8.GetString(result);
    }
  }
}
