/*
 * Hex text helpers used to read reply strings. One turns a two-character hex pair into a byte, and
 * the other turns a run of pairs into a byte list by calling the first on each pair in order.
 */
using System;
using System.Collections.Generic;

namespace TWN4Library.Twn4_Api_Lib
{
    public static class Twn4_Extensions
    {
        public static byte EncodeStringByte(this string input)
        {
            int counter = 0;
            byte ac = 0;
            foreach (var c in input)
            {
                switch(c)
                {
                    case '0':
                        ac += 0;
                        break;

                    case '1':
                        ac += 1;
                        break;

                    case '2':
                        ac += 2;
                        break;

                    case '3':
                        ac += 3;
                        break;

                    case '4':
                        ac += 4;
                        break;

                    case '5':
                        ac += 5;
                        break;

                    case '6':
                        ac += 6;
                        break;

                    case '7':
                        ac += 7;
                        break;

                    case '8':
                        ac += 8;
                        break;

                    case '9':
                        ac += 9;
                        break;

                    case 'A':
                    case 'a':
                        ac += 10;
                        break;

                    case 'B':
                    case 'b':
                        ac += 11;
                        break;

                    case 'C':
                    case 'c':
                        ac += 12;
                        break;

                    case 'D':
                    case 'd':
                        ac += 13;
                        break;

                    case 'E':
                    case 'e':
                        ac += 14;
                        break;

                    case 'F':
                    case 'f':
                        ac += 15;
                        break;

                    // Any character other than a hex digit within the first two throws; letters A
                    // to F are accepted in either case.
                    default:
                        throw new Exception("Invalid input char");
                }
                // After the first digit is added it is shifted into the high nibble, and after the
                // second digit the loop stops, so characters past two are ignored. For "E9", 14 is
                // shifted to 224, then 9 is added to give 0xE9. A single "A" returns 0xA0, and an
                // empty string returns 0.
                if(counter >= 1)
                {
                    break;
                }
                ac <<= 4;
                counter++;
            }
            return ac;
        }

        public static List<byte> EncodeStringByteToList(this string input)
        {
            var ls = new List<byte>();
            // Integer division drops a trailing odd character, so "ABC" gives the single byte 0xAB
            // and a one-character string gives an empty list.
            for (int i = 0; i < input.Length / 2; i++)
            {
                ls.Add(EncodeStringByte(input.Substring(i * 2, 2)));
            }
            return ls;
        }
    }
}
