/*
 * Keeps a per-user P-256 ECDSA private key in a file under local application data, and uses it to
 * publish the public key and to sign payloads. Both public methods load or create the key on every
 * call and dispose it afterwards, so the key file is the only state shared between calls. Before
 * signing, the payload is made canonical: any signature property is dropped, top-level properties
 * are sorted, and the result is serialized as compact JSON. A verifier must rebuild exactly that
 * JSON before checking the signature.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Pellaza.Service
{
    public static class SecurityHelper
    {
        private static readonly string KeyFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Pellaza", "device.key");

        /// <summary>
        /// The caller owns the returned key and must dispose it. If the file is missing or cannot
        /// be imported, a new key is generated and overwrites the file, which changes the public
        /// key reported from then on.
        /// </summary>
        private static ECDsa GetOrGenerateKey()
        {
            var dir = Path.GetDirectoryName(KeyFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir!);
            }

            var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);

            if (File.Exists(KeyFilePath))
            {
                try
                {
                    byte[] privateKeyRaw = File.ReadAllBytes(KeyFilePath);
                    ecdsa.ImportECPrivateKey(privateKeyRaw, out _);
                    return ecdsa;
                }
                catch { }
            }

            // Generate and save new key
            byte[] privateKey = ecdsa.ExportECPrivateKey();
            // The bytes are saved in the same ECPrivateKey format that ImportECPrivateKey reads
            // back above.
            File.WriteAllBytes(KeyFilePath, privateKey);
            return ecdsa;
        }

        public static string GetPublicKeyBase64()
        {
            using var ecdsa = GetOrGenerateKey();
            // Exports the DER-encoded SubjectPublicKeyInfo, so the Base64 text is a standard
            // encoded public key rather than raw curve points.
            var subjectPublicKeyInfo = ecdsa.ExportSubjectPublicKeyInfo();
            return Convert.ToBase64String(subjectPublicKeyInfo);
        }

        public static string SignPayload(object payload)
        {
            using var ecdsa = GetOrGenerateKey();

            // 1. Convert object to JObject
            var jPayload = JObject.FromObject(payload);
            
            // 2. Remove signature property if it exists
            jPayload.Remove("signature");

            // 3. Sort top-level properties by name
            var sortedProperties = jPayload.Properties().OrderBy(p => p.Name).ToList();
            // Only the top level is sorted; for example, properties b, a become a, b, but nested
            // objects and array items keep their serialized order.
            var sortedPayload = new JObject(sortedProperties);

            // 4. Serialize to string without whitespace
            string payloadStr = sortedPayload.ToString(Formatting.None);

            byte[] dataToSign = Encoding.UTF8.GetBytes(payloadStr);
            // The data is hashed with SHA-256 before signing, and by default .NET returns the
            // fixed-length r||s form, which is 64 bytes for P-256.
            byte[] signature = ecdsa.SignData(dataToSign, HashAlgorithmName.SHA256);
            
            return Convert.ToBase64String(signature);
        }
    }
}
