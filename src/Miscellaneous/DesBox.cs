namespace DeviceSDK.Miscellaneous
{
    /// <summary>
    /// DES engine of FIPS 46, one bit to a byte, driven step by step by DesKey
    /// </summary>
    public class DesBox
    {
        // initial permutation; UNIP applies its inverse
        static readonly byte[] s_IP = {
            58, 50, 42, 34, 26, 18, 10, 2, 60, 52, 44, 36, 28, 20, 12, 4,
            62, 54, 46, 38, 30, 22, 14, 6, 64, 56, 48, 40, 32, 24, 16, 8,
            57, 49, 41, 33, 25, 17, 9, 1, 59, 51, 43, 35, 27, 19, 11, 3,
            61, 53, 45, 37, 29, 21, 13, 5, 63, 55, 47, 39, 31, 23, 15, 7 };

        // permutation of the S-box output
        static readonly byte[] s_P = {
            16, 7, 20, 21, 29, 12, 28, 17, 1, 15, 23, 26, 5, 18, 31, 10,
            2, 8, 24, 14, 32, 27, 3, 9, 19, 13, 30, 6, 22, 11, 4, 25 };

        // permuted choice 1, into C (first 28) and D (last 28)
        static readonly byte[] s_PC1 = {
            57, 49, 41, 33, 25, 17, 9, 1, 58, 50, 42, 34, 26, 18,
            10, 2, 59, 51, 43, 35, 27, 19, 11, 3, 60, 52, 44, 36,
            63, 55, 47, 39, 31, 23, 15, 7, 62, 54, 46, 38, 30, 22,
            14, 6, 61, 53, 45, 37, 29, 21, 13, 5, 28, 20, 12, 4 };

        // permuted choice 2, from C and D into a round key
        static readonly byte[] s_PC2 = {
            14, 17, 11, 24, 1, 5, 3, 28, 15, 6, 21, 10,
            23, 19, 12, 4, 26, 8, 16, 7, 27, 20, 13, 2,
            41, 52, 31, 37, 47, 55, 30, 40, 51, 45, 33, 48,
            44, 49, 39, 56, 34, 53, 46, 42, 50, 36, 29, 32 };

        // S-boxes, 4 rows of 16 each
        static readonly byte[,] s_S = {
            { 14, 4, 13, 1, 2, 15, 11, 8, 3, 10, 6, 12, 5, 9, 0, 7, 0, 15, 7, 4, 14, 2, 13, 1, 10, 6, 12, 11, 9, 5, 3, 8,
              4, 1, 14, 8, 13, 6, 2, 11, 15, 12, 9, 7, 3, 10, 5, 0, 15, 12, 8, 2, 4, 9, 1, 7, 5, 11, 3, 14, 10, 0, 6, 13 },
            { 15, 1, 8, 14, 6, 11, 3, 4, 9, 7, 2, 13, 12, 0, 5, 10, 3, 13, 4, 7, 15, 2, 8, 14, 12, 0, 1, 10, 6, 9, 11, 5,
              0, 14, 7, 11, 10, 4, 13, 1, 5, 8, 12, 6, 9, 3, 2, 15, 13, 8, 10, 1, 3, 15, 4, 2, 11, 6, 7, 12, 0, 5, 14, 9 },
            { 10, 0, 9, 14, 6, 3, 15, 5, 1, 13, 12, 7, 11, 4, 2, 8, 13, 7, 0, 9, 3, 4, 6, 10, 2, 8, 5, 14, 12, 11, 15, 1,
              13, 6, 4, 9, 8, 15, 3, 0, 11, 1, 2, 12, 5, 10, 14, 7, 1, 10, 13, 0, 6, 9, 8, 7, 4, 15, 14, 3, 11, 5, 2, 12 },
            { 7, 13, 14, 3, 0, 6, 9, 10, 1, 2, 8, 5, 11, 12, 4, 15, 13, 8, 11, 5, 6, 15, 0, 3, 4, 7, 2, 12, 1, 10, 14, 9,
              10, 6, 9, 0, 12, 11, 7, 13, 15, 1, 3, 14, 5, 2, 8, 4, 3, 15, 0, 6, 10, 1, 13, 8, 9, 4, 5, 11, 12, 7, 2, 14 },
            { 2, 12, 4, 1, 7, 10, 11, 6, 8, 5, 3, 15, 13, 0, 14, 9, 14, 11, 2, 12, 4, 7, 13, 1, 5, 0, 15, 10, 3, 9, 8, 6,
              4, 2, 1, 11, 10, 13, 7, 8, 15, 9, 12, 5, 6, 3, 0, 14, 11, 8, 12, 7, 1, 14, 2, 13, 6, 15, 0, 9, 10, 4, 5, 3 },
            { 12, 1, 10, 15, 9, 2, 6, 8, 0, 13, 3, 4, 14, 7, 5, 11, 10, 15, 4, 2, 7, 12, 9, 5, 6, 1, 13, 14, 0, 11, 3, 8,
              9, 14, 15, 5, 2, 8, 12, 3, 7, 0, 4, 10, 1, 13, 11, 6, 4, 3, 2, 12, 9, 5, 15, 10, 11, 14, 1, 7, 6, 0, 8, 13 },
            { 4, 11, 2, 14, 15, 0, 8, 13, 3, 12, 9, 7, 5, 10, 6, 1, 13, 0, 11, 7, 4, 9, 1, 10, 14, 3, 5, 12, 2, 15, 8, 6,
              1, 4, 11, 13, 12, 3, 7, 14, 10, 15, 6, 8, 0, 5, 9, 2, 6, 11, 13, 8, 1, 4, 10, 7, 9, 5, 0, 15, 14, 2, 3, 12 },
            { 13, 2, 8, 4, 6, 15, 11, 1, 10, 9, 3, 14, 5, 0, 12, 7, 1, 15, 13, 8, 10, 3, 7, 4, 12, 5, 6, 11, 0, 14, 9, 2,
              7, 11, 4, 1, 9, 12, 14, 2, 0, 6, 10, 13, 15, 3, 5, 8, 2, 1, 14, 7, 4, 10, 8, 13, 15, 12, 9, 0, 3, 5, 6, 11 } };

        // the 64 bits loaded, then given back
        byte[] m_bits = new byte[64];
        // key halves C and D
        byte[] m_C = new byte[28];
        byte[] m_D = new byte[28];
        // data halves L and R
        byte[] m_L = new byte[32];
        byte[] m_R = new byte[32];
        // R expanded to 48 bits, then xored with the round key
        byte[] m_E = new byte[48];
        // S-box output, then f after P
        byte[] m_F = new byte[32];

        /** Loads 8 bytes as 64 bits, the first bit the most significant of the first byte */
        public void BitToByte(byte[] oIn)
        {
            for (int i = 0; i < 64; i++)
            {
                m_bits[i] = (byte)((oIn[i / 8] >> (7 - i % 8)) & 1);
            }
        }

        /** Gives the 64 bits back as 8 bytes */
        public byte[] ByteToBit()
        {
            byte[] oOut = new byte[8];
            for (int i = 0; i < 64; i++)
            {
                oOut[i / 8] |= (byte)(m_bits[i] << (7 - i % 8));
            }
            return oOut;
        }

        /** PC-1 of the loaded key into C and D */
        public void Des_KP1()
        {
            for (int i = 0; i < 28; i++)
            {
                m_C[i] = m_bits[s_PC1[i] - 1];
                m_D[i] = m_bits[s_PC1[i + 28] - 1];
            }
        }

        /** Rotates C and D left by one */
        public void Des_KM()
        {
            byte c = m_C[0], d = m_D[0];
            for (int i = 0; i < 27; i++)
            {
                m_C[i] = m_C[i + 1];
                m_D[i] = m_D[i + 1];
            }
            m_C[27] = c;
            m_D[27] = d;
        }

        /** PC-2 of C and D into a round key */
        public void Des_KP2(byte[] oKey)
        {
            for (int i = 0; i < 48; i++)
            {
                oKey[i] = s_PC2[i] <= 28 ? m_C[s_PC2[i] - 1] : m_D[s_PC2[i] - 29];
            }
        }

        /** Initial permutation of the loaded block into L and R */
        public void Des_IP()
        {
            for (int i = 0; i < 32; i++)
            {
                m_L[i] = m_bits[s_IP[i] - 1];
                m_R[i] = m_bits[s_IP[i + 32] - 1];
            }
        }

        /** Expands R to 48 bits: six bits a group, each group starting a bit before its four */
        public void Des_E()
        {
            for (int i = 0; i < 48; i++)
            {
                m_E[i] = m_R[(4 * (i / 6) + i % 6 + 31) % 32];
            }
        }

        /** Xors the expanded R with the round key */
        public void Des_XR(byte[] oKey)
        {
            for (int i = 0; i < 48; i++)
            {
                m_E[i] ^= oKey[i];
            }
        }

        /** The eight S-boxes, six bits in and four out each */
        public void Des_S()
        {
            for (int n = 0; n < 8; n++)
            {
                int j = n * 6;
                int row = m_E[j] * 2 + m_E[j + 5];
                int col = m_E[j + 1] * 8 + m_E[j + 2] * 4 + m_E[j + 3] * 2 + m_E[j + 4];
                byte v = s_S[n, row * 16 + col];
                for (int k = 0; k < 4; k++)
                {
                    m_F[n * 4 + k] = (byte)((v >> (3 - k)) & 1);
                }
            }
        }

        /** Permutation P of the S-box output */
        public void Des_P()
        {
            byte[] oTemp = (byte[])m_F.Clone();
            for (int i = 0; i < 32; i++)
            {
                m_F[i] = oTemp[s_P[i] - 1];
            }
        }

        /** L xor f, then L and R swap, but for the last round (15) */
        public void Des_XT(byte nRound)
        {
            for (int i = 0; i < 32; i++)
            {
                m_L[i] ^= m_F[i];
            }
            if (nRound != 15)
            {
                byte[] oTemp = m_L;
                m_L = m_R;
                m_R = oTemp;
            }
        }

        /** Inverse initial permutation of L and R into the block */
        public void Des_UNIP()
        {
            for (int i = 0; i < 64; i++)
            {
                m_bits[s_IP[i] - 1] = i < 32 ? m_L[i] : m_R[i - 32];
            }
        }
    }
}
