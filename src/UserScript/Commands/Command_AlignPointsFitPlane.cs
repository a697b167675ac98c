/*
 * Runs an embedded script as a Rhino command. Each run first makes sure the shared library is
 * loaded. On first use it reads this command's encrypted text from the "ScriptCode" resources by
 * English name, decrypts it, and caches it wrapped in -_RunScript.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Resources;
using System.Reflection;

namespace UserScript.Commands
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
  public class Command_AlignPointsFitPlane : Rhino.Commands.Command
  {
    public override string EnglishName { get { return "AlignPointsFitPlane"; } }

    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      //Make sure the libraries are loaded
      CompilerPlugin.LoadLibraries();

      // m_script stays null until both the lookup and the decryption succeed, so a failed run
      // retries them next time.
      if (m_script == null)
      {
        ResourceManager manager = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly() );
        string script = manager.GetString(EnglishName);
        if (script == null)
        {
          Rhino.RhinoApp.WriteLine("The script code for {0} could not be retrieved from the plugin resources.", EnglishName);
          return Rhino.Commands.Result.Failure;
        }

        m_script = DecryptString(script);

        // A decrypted body X becomes "-_RunScript ( X )"; the hyphen suppresses dialogs and the
        // underscore forces English command names.
        m_script = string.Format("-_RunScript ( {0} )", m_script);
      }

      // Passing false stops the script text being echoed to the command line; any false result is
      // reported as Cancel.
      if (Rhino.RhinoApp.RunScript(m_script, false))
        return Rhino.Commands.Result.Success;

      return Rhino.Commands.Result.Cancel;
    }

    private string m_script;
    /// <summary>
    /// Decrypts the string using Rijndael symmetric key encryption.
    /// </summary>
    /// <param name="text">String to decrypt. Must be base64 encoded.</param>
    /// <returns>The decrypted string.</returns>
    private string DecryptString(string text)
    {
      if (text == null) throw new ArgumentNullException("text");

      // An empty resource still runs, as "-_RunScript (  )".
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
      // These settings must match the encrypting side; bad base64 throws FormatException, and a
      // mismatched key or corrupt data can throw CryptographicException.
      rijndael.Mode = CipherMode.CBC;
      rijndael.Padding = PaddingMode.PKCS7;

      ICryptoTransform decryptor = rijndael.CreateDecryptor();
      byte[] result = decryptor.TransformFinalBlock(buf, 0, buf.Length);
      return Encoding.UTF8.GetString(result);
    }
  }
}
