/*
 * Two independent DES helpers. SimpleDES wraps the framework DES provider in ECB mode with no
 * padding and transforms exactly one 8-byte block per call. LoadKey must run before Encrypt or
 * Decrypt. DesKey precomputes 16 48-byte round keys at Load and runs each block through DesBox
 * steps. Decryption is encryption with the round keys taken in reverse order.
 */
using System;
using System.Security.Cryptography;

namespace DeviceSDK.Miscellaneous
{
    /// <summary>
    /// DES encrypt and decrypt
    /// </summary>
    public class SimpleDES
    {
        ICryptoTransform m_oEncrypt;
        ICryptoTransform m_oDecrypt;

        public SimpleDES()
        {
            
        }


        public void LoadKey(byte[] oKeyBuff, int iKeyOffset)
		{
            DES des = new DESCryptoServiceProvider();
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.None;
            //为了保证兼容性的同时全面支持DES兼容的长度8byte的秘钥。
            byte[] key = new byte[8];
            // Exactly eight key bytes are taken from iKeyOffset; fewer available bytes make
            // Array.Copy throw.
            Array.Copy(oKeyBuff, iKeyOffset, key, 0, 8);
            des.Key = key;

            // ECB mode ignores the IV, so this zero IV has no effect on the output.
            des.IV = new byte[8];
            
            m_oDecrypt = des.CreateDecryptor();
            m_oEncrypt = des.CreateEncryptor();
		}

        public void Encrypt(byte[] oInput, int iInputOffset,
            byte[] oOutput, int iOutputOffset)
        {
            // Always one 8-byte block; the output array must have eight bytes free at
            // iOutputOffset.
            m_oEncrypt.TransformBlock(oInput, iInputOffset, 8,
                oOutput, iOutputOffset);
        }

        public void Decrypt(byte[] oInput, int iInputOffset,
            byte[] oOutput, int iOutputOffset)
        {
            m_oDecrypt.TransformBlock(oInput, iInputOffset, 8,
                oOutput, iOutputOffset);
        }
    }

  
    public class DesKey
    {
        byte[][] m_keyInfo;

        public DesKey()
        {
            m_keyInfo = new byte[16][];
            for (int i = 0; i < 16; i++)
            {
                m_keyInfo[i] = new byte[48];
            }
        }

        public DesKey(byte[] oKey)
            :this()
        {
            Load(oKey);
        }

        public void Load(byte[] oKey)
        {
            DesBox DesA = new DesBox();
            DesA.BitToByte(oKey);
            DesA.Des_KP1();
            byte i;
            for (i = 0; i < 16; i++)
            {
                DesA.Des_KM();
                // Des_KM runs once in rounds 0, 1, 8 and 15 and twice in every other round. That
                // gives 28 calls over 16 rounds, matching the DES key-schedule shift counts.
                if (i > 1 && i != 8 && i != 15)
                {
                    DesA.Des_KM();
                }
                DesA.Des_KP2(m_keyInfo[i]);
            }
        }

        public byte[] Encrypt(byte[] pIn)
        {
            DesBox DesA = new DesBox();
            DesA.BitToByte(pIn);
            DesA.Des_IP();
            byte i;
            for (i = 0; i < 16; i++)
            {
                DesA.Des_E();
                DesA.Des_XR(m_keyInfo[i]);
                DesA.Des_S();
                DesA.Des_P();
                DesA.Des_XT(i);
            }
            DesA.Des_UNIP();
            return DesA.ByteToBit();
        }

        public byte[] Decrypt(byte[] pIn)
        {
            DesBox DesA = new DesBox();
            DesA.BitToByte(pIn);
            DesA.Des_IP();
            byte i;
            for (i = 0; i < 16; i++)
            {
                DesA.Des_E();
                // Round i uses round key 15 - i, the encryption order reversed.
                DesA.Des_XR(m_keyInfo[15 - i]);
                DesA.Des_S();
                DesA.Des_P();
                DesA.Des_XT(i);
            }
            DesA.Des_UNIP();
            return DesA.ByteToBit();
        }
    }
}
