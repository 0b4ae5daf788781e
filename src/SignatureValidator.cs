/*
 * Checks an RSA PKCS#1 v1.5 signature over the SHA-256 hash of a UTF-8 string against one public
 * key embedded as base64. Validate first pulls the modulus and exponent out of the key's
 * DER-encoded public key info with a hand-written reader, then imports them and verifies the
 * base64 signature.
 */
using System;
using System.IO;
using System.Linq;

namespace AlphaControlAgent
{
    /// <summary>
    /// Validate a CMSP signature
    /// </summary>
    public class SignatureValidator
    {
        /// <summary>
        /// Check validity of a pre-hashed message with a base64 encoded, RSA signature
        /// </summary>
        /// <param name="preHashed">hashed message</param>
        /// <param name="signature">signature of message</param>
        /// <returns>true is signed by an ALPHA entity, false otherwise</returns>
        public static bool Validate(string preHashed, string signature)
        {
            // On any unexpected layout the extractor returns early, leaving both arrays empty or
            // only the modulus filled.
            ExtractPublicKeyParameters(_publicKeyBytes, out var modulus, out var exponent);

            var parameters = new System.Security.Cryptography.RSAParameters
            {
                Modulus = modulus,
                Exponent = exponent
            };

            using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
            {
                rsa.ImportParameters(parameters);
                using (var hash256 = System.Security.Cryptography.SHA256.Create())
                {
                    // The string is hashed here, so callers pass the plain text and not a digest,
                    // whatever the parameter name says.
                    var preHashedBytes = System.Text.Encoding.UTF8.GetBytes(preHashed);
                    var hashBytes = hash256.ComputeHash(preHashedBytes);

                    var deformatter = new System.Security.Cryptography.RSAPKCS1SignatureDeformatter(rsa);

                    deformatter.SetHashAlgorithm(@"SHA256");

                    // Convert.FromBase64String throws FormatException on malformed input and
                    // throws on a null signature as well; neither is caught here.
                    if (deformatter.VerifySignature(hashBytes, Convert.FromBase64String(signature)))
                        return true;
                }
            }

            // A signature that decodes but fails verification returns false.
            return false;
        }

        /// <summary>
        ///  Extract public key parameters (modulus and exponent)
        /// </summary>
        private static void ExtractPublicKeyParameters(byte[] publicKey, out byte[] modulus, out byte[] exponent)
        {
            modulus = Array.Empty<byte>();
            exponent = Array.Empty<byte>();

            // Header is SEQUENCE of:
            // SEQUENCE of:
            //  OID
            //  NULL
            // BIT STRING [PublicKeyInfo]

            using (var ms = new MemoryStream(publicKey))
            {
                using (var reader = new BinaryReader(ms))
                {
                    // SEQUENCE
                    var tagAndLength = reader.ReadUInt16();
                    // ReadUInt16 is little-endian, so 0x8130 is the tag byte 0x30 followed by
                    // 0x81, a DER long-form length held in one byte, which is skipped; 0x8230
                    // means two length bytes. Short-form lengths fall through to return.
                    if (tagAndLength == 0x8130)
                        reader.ReadByte();
                    else if (tagAndLength == 0x8230)
                        reader.ReadInt16();
                    else
                        return;

                    // The next fifteen bytes must equal SeqOid exactly; any other algorithm
                    // identifier stops parsing.
                    var algorithmIdentifier = reader.ReadBytes(15);
                    if (!algorithmIdentifier.SequenceEqual(SeqOid))
                        return;

                    // BIT STRING
                    tagAndLength = reader.ReadUInt16();
                    // Same long-form length handling, for tag 0x03.
                    if (tagAndLength == 0x8103)
                        reader.ReadByte();
                    else if (tagAndLength == 0x8203)
                        reader.ReadInt16();
                    else
                        return;

                    // Unused padding length
                    if (reader.ReadByte() != 0)
                        return;

                    // SEQUENCE
                    tagAndLength = reader.ReadUInt16();
                    if (tagAndLength == 0x8130)
                        reader.ReadByte();
                    else if (tagAndLength == 0x8230)
                        reader.ReadInt16();
                    else
                        return;

                    // INTEGER (Modulus)
                    tagAndLength = reader.ReadUInt16();
                    byte lowByte = 0;
                    byte highByte = 0;
                    if (tagAndLength == 0x8102)
                    {
                        lowByte = reader.ReadByte();
                    }
                    else if (tagAndLength == 0x8202)
                    {
                        highByte = reader.ReadByte();
                        lowByte = reader.ReadByte();
                    }
                    else
                        return;

                    // DER stores a two-byte length high byte first, so it is reordered into
                    // little-endian for BitConverter: bytes 0x01 0x01 give 257, and a one-byte
                    // length 0x80 gives 128.
                    byte[] modulusLengthBytes = { lowByte, highByte, 0x00, 0x00 };
                    var modulusLen = BitConverter.ToInt32(modulusLengthBytes, 0);
                    // PeekChar decodes with the reader's encoding without advancing, and a zero
                    // byte reads as 0.
                    var firstByte = reader.PeekChar();

                    //Delete the padded (separator) byte if found
                    if (firstByte == 0)
                    {
                        // A leading zero keeps a DER integer positive; dropping it and shortening
                        // the count by one turns 257 bytes into a 256-byte modulus.
                        reader.ReadByte();
                        modulusLen--;
                    }

                    modulus = reader.ReadBytes(modulusLen);

                    // INTEGER (Exponent)
                    if (reader.ReadByte() != 0x02)
                        return;
                    // The exponent must be tagged 0x02 and carry a single short-form length byte.
                    int exponentLen = reader.ReadByte();
                    exponent = reader.ReadBytes(exponentLen);
                }
            }
        }

        private static readonly string _publicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA0YmxeR/2wifvwd/MQXb/5tsLsvlMs50tmraklX8MKsU1EgEpRZ+W0Ro1ZHoLhQG53oq9hPz9bmJge78yZr6l1QJWz6wCj+yQUxM5f0gt4fHEf2yA94Tklnds7JPr2vQRb5rjAnxnt7722oWFc1bxFFsIcIhOI/EHYCE0qSPE1pKMXALkHZYoDQEFUu3YgEc0Oo7ClJNFrB75g6tVZRqGKxVvYQBb9zKDxhBRnDkhZuB7D1gRaR9PNwCr7tVtPt40c+CCf5ktUkeu4JzaiEipWvKYgRvotqsFtZF5uFso2UmdvxO+lIw9i/GPDfgS4JhKu/Y9lCuaan+xEluhSK0vpQIDAQAB";
        /// <summary>
        /// Decoded once when the class initializes and reused by every Validate call.
        /// </summary>
        private static readonly byte[] _publicKeyBytes = Convert.FromBase64String(_publicKey);

        private static readonly byte[] SeqOid = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
    }
}
