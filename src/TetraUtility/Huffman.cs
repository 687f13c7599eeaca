using System;
using System.Linq;
using System.Runtime.InteropServices;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Interface to HuffmanLib, a Dispatcher component that performs Huffman Decoding/Encoding
    /// Implements #pragmas declared in HuffmanLib.h
    /// </summary>
    public static class Huffman
    {
        /// <summary>
        /// The native entry points of HuffmanLib.dll. All use Cdecl, so the declared signatures
        /// must match HuffmanLib exactly or the stack is corrupted.
        /// </summary>
        internal static class UnsafeNativeMethods
        {
            [DllImport("HuffmanLib.dll", EntryPoint = "UnhuffTables",
                CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe int UnhuffTablesWrapper(HuffedStruct structInputHuffed,
                uint nHuffPromptDataTableSize,
                ushort** ppUnhuffPromptTable); // *ppUnhuffPromptTable points to binary unhuffman prompt data table

            [DllImport("HuffmanLib.dll", EntryPoint = "HuffTables",
                CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe int HuffTablesWrapper(ushort* pUnhuffPromptTable,
                uint nUnhuffPromptTableSize, out HuffedStruct pStructOutputHuffed);

            [DllImport("HuffmanLib.dll", EntryPoint = "FreeTablesMemory",
                CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe int FreeTablesMemoryWrapper(HuffedStruct* pStructHuffed);

            [DllImport("HuffmanLib.dll", EntryPoint = "FreePromptMemory",
                CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe int FreePromptMemoryWrapper(ushort* pPrompts);
        }
        /// <summary>
        /// non-exported wrapper function for UnhuffTables
        /// </summary>
        /// <param name="structInputHuffed">input      - HuffedStruct containing subfields that make up
        /// the huffed prompt tables</param>
        /// <param name="nHuffPromptDataTableSize">input - Huffman pompt data table size</param>
        /// <param name="ppUnhuffPromptTable">output    - pointer to the UNHUFFED prompt table:
        /// all of the prompts in wide-char format, null-term'ed</param>
        /// <returns>int - zero, or error code</returns>
        internal static unsafe int UnhuffTablesWrapper(HuffedStruct structInputHuffed, uint nHuffPromptDataTableSize,
            ushort** ppUnhuffPromptTable)
        {
            return UnsafeNativeMethods.UnhuffTablesWrapper(structInputHuffed, nHuffPromptDataTableSize, ppUnhuffPromptTable);
        }

        /// <summary>
        /// non-exported wrapper function for HuffTables
        /// </summary>
        /// <param name="pUnhuffPromptTable">input      - pointer to the UNHUFFED prompt table:
        /// all of the prompts in wide-char format, null-term'ed</param>
        /// <param name="nUnhuffPromptTableSize">input - Unhuffman pompt table size</param>
        /// <param name="pStructOutputHuffed">output   - HuffedStruct containing subfields that make up
        /// the huffed prompt tables</param>
        /// <returns>int - zero, or error code</returns>
        internal static unsafe int HuffTablesWrapper(ushort* pUnhuffPromptTable,
            uint nUnhuffPromptTableSize,  out HuffedStruct pStructOutputHuffed)
        {
            return UnsafeNativeMethods.HuffTablesWrapper(pUnhuffPromptTable, nUnhuffPromptTableSize, out pStructOutputHuffed);
        }

        /// <summary>
        /// non-exported wrapper function for FreeTablesMemory
        /// </summary>
        /// <param name="pStructHuffed">input  - HuffedStruct of which to free the memory</param>
        /// <returns>int - zero, or error code</returns>
        internal static unsafe int FreeTablesMemoryWrapper(HuffedStruct* pStructHuffed)
        {
            return UnsafeNativeMethods.FreeTablesMemoryWrapper(pStructHuffed);
        }
        /// <summary>
        /// non-exported wrapper function for FreePromptMemory
        /// </summary>
        /// <param name="pPrompts">input   - a ptr to block memory to free</param>
        /// <returns>int - zero, or error code</returns>
        internal static unsafe int FreePromptMemoryWrapper(ushort* pPrompts)
        {
            return UnsafeNativeMethods.FreePromptMemoryWrapper(pPrompts);
        }
        /// <summary>
        /// Shared by UnhuffCS and Huff so that only one native Huffman call runs at a time.
        /// </summary>
        static object _huffmanLock = 0;
        /// <summary>
        /// Unhuffman for C# applications.
        /// Should not use Prompt Editor as it uses old C++ calls.
        /// </summary>
        /// <param name="structInputHuffed">HuffedStructCS whose contents are to be Unhuff'd</param>
        /// <param name="huffPromptDataTableSize">huffPromptDataTableSize from input structInputHuffed</param>
        /// <param name="promptDataStringArray">output string array of unhuff'd promp table</param>
        /// <returns>true if unhuff'ing is a success</returns>
        public static unsafe bool UnhuffCS(HuffedStructCS structInputHuffed, uint huffPromptDataTableSize,
            out string[] promptDataStringArray)
        {
            try
            {
                // if the huffman lib doesn't support multitasking, then we're locking at this point
                lock (_huffmanLock)
                {
                    HuffedStruct structInputHuffedNative = new HuffedStruct();

                    // Pins huffData so the three table pointers stay valid during the native call.
                    // Each pointer is an index into the same array. An index outside the array
                    // throws before any native call, and the catch below turns that into a false
                    // return.
                    fixed (byte* pPromptData = &structInputHuffed.huffData[structInputHuffed.huffPromptDataPtr])
                    fixed (byte* pDecodeTable = &structInputHuffed.huffData[structInputHuffed.huffDecodeTablePtr])
                    fixed (byte* pOffsetTable = &structInputHuffed.huffData[structInputHuffed.huffOffsetTablePtr])
                    {
                        structInputHuffedNative.pHuffPromptDataTable = pPromptData;
                        structInputHuffedNative.pHuffDecodeTable = pDecodeTable;
                        structInputHuffedNative.pHuffOffsetTable = pOffsetTable;

                        structInputHuffedNative.nHuffPromptDataTableSize = structInputHuffed.huffPromptDataTableSize;
                        structInputHuffedNative.nHuffDecodeTableSize = structInputHuffed.huffDecodeTableSize;
                        structInputHuffedNative.nHuffOffsetTableSize = structInputHuffed.huffOffsetTableSize;

                        ushort* unhuffPromptTable = null;
                        // On return, unhuffPromptTable points to huffPromptDataTableSize UTF-16
                        // prompts. They lie back to back in one block, each ending in a 0 char.
                        int unhuffResult = UnhuffTablesWrapper(structInputHuffedNative, huffPromptDataTableSize, &unhuffPromptTable);
                        if (unhuffResult != 0)
                        {
                            TraceLogger.Instance.WriteError("UnhuffTables failed: {0}", unhuffResult);
                            promptDataStringArray = null;
                            return false;
                        }

                        // copy the prompts out into a string array which will get passed up
                        promptDataStringArray = new String[huffPromptDataTableSize];

                        // this is to convert the unhuffed bytes in format they are in into Unicode chars
                        System.Text.UnicodeEncoding unicodeEncoding
                            = new System.Text.UnicodeEncoding();

                        // start is index of current prompt
                        int start = 0;
                        // check is index of current character in current prompt
                        int check = 0;
                        string prompt = "";

                        // start and check walk through that single block. For example, the block
                        // "AB\0C\0" with a size of 2 gives "AB" (4 bytes) and then "C" (2 bytes).
                        for (int i = 0; i < huffPromptDataTableSize; i++)
                        {
                            // null terminator marks end of prompt
                            while (unhuffPromptTable[check] != '\0')
                                check++;

                            // set up to number of bytes in prompt, marshal
                            // into a C# usable byte array
                            byte[] promptBytes = new byte[(check - start) * 2];
                            for (int j = start, k = 0; j < check; j++, k += 2)
                            {
                                // The low byte comes first, which matches the little-endian layout
                                // that the default UnicodeEncoding decodes.
                                promptBytes[k] = (byte)(unhuffPromptTable[j] & 0xff); // lo byte
                                promptBytes[k + 1] = (byte)(unhuffPromptTable[j] >> 8); // hi byte
                            }

                            // convert the unhuffed prompt bytes into a string
                            prompt = unicodeEncoding.GetString(promptBytes);
                            promptDataStringArray[i] = prompt;
                            // Steps over the terminator so the next prompt starts on its first
                            // char.
                            check++;
                            start = check;
                        }

                        // Every prompt has already been copied into a managed string, so none of
                        // them refers to this native block when it is freed.
                        FreePromptMemoryWrapper(unhuffPromptTable);
                        return true;
                    }
                }
            }
            catch (CCustomException e)
            {
                // Failures are logged and reported as false with a null array. No exception leaves
                // this method.
                TraceLogger.Instance.WriteError("Exception #{0}: {1}", e.ErrorID, e);
                promptDataStringArray = null;
                return false;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Exception: {0}", ex);
                promptDataStringArray = null;
                return false;
            }
        }

        /// <summary>
        /// Wrapper for HuffTables -> does the C# marshalling for you
        /// </summary>
        /// <param name="promptDataStringArray">input - prompts to be huffed</param>
        /// <param name="nUnhuffPromptTableSize">input - Unhuffman pompt table size</param>
        /// <param name="huffedStruct">output - huffed prompt tables</param>
        /// <returns>true if encoding was a success</returns>
        public static unsafe bool Huff(string[] promptDataStringArray, uint nUnhuffPromptTableSize, out HuffedStruct huffedStruct)
        {
            huffedStruct = new HuffedStruct();
            // A null or empty input returns false before the lock. huffedStruct is still a default
            // struct in that case.
            if (promptDataStringArray == null || promptDataStringArray.Length == 0)
            {
                return false;
            }

            try
            {
                // if the huffman lib doesn't support multitasking, then we're locking at this point
                lock (_huffmanLock)
                {
                    // we'll convert each string into unicode for the callouts to the C++
                    // funcs which expect wchar*
                    // writing unicode bytes into a byte array delimited by NULLs (0's) to
                    // separate strings should do the trick -- 
                    // unmashal into a ushort*
                    System.Text.UnicodeEncoding unicodeEncoding
                        = new System.Text.UnicodeEncoding();

                    // in Unicode, 2 bytes per char
                    int totalChars = 0;
                    // add a NULL char at end of each prompt
                    for (int i = 0; i < promptDataStringArray.Length; i++)
                        totalChars += (promptDataStringArray[i].Length + 1);

                    // A null element throws on its Length above. The catch below turns that into
                    // false.
                    byte[] allPromptsUnicodeBytes = new byte[totalChars * 2];
                    int destIndex = 0;
                    for (int i = 0; i < promptDataStringArray.Length; i++)
                    {
                        // UTF-16 GetBytes yields exactly Length*2 bytes, because surrogate pairs
                        // already count as two chars. That keeps destIndex in step with
                        // totalChars.
                        System.Array.Copy(unicodeEncoding.GetBytes(promptDataStringArray[i]), 0, 
                            allPromptsUnicodeBytes, destIndex, promptDataStringArray[i].Length*2);
                        destIndex += promptDataStringArray[i].Length * 2;
                        // Writes the two-byte 0 terminator. An empty string therefore contributes
                        // only a terminator, so the buffer is never zero length.
                        allPromptsUnicodeBytes[destIndex] = 0;
                        allPromptsUnicodeBytes[destIndex + 1] = 0;
                        destIndex += 2;
                    }
                    // marshalled byte buffer containing unicode prompts that huffman lib expects
                    int huffResult;
                    fixed (byte* pBytePromptBuffer = &allPromptsUnicodeBytes[0])
                    {
                        huffResult = HuffTablesWrapper((ushort*)pBytePromptBuffer,
                            nUnhuffPromptTableSize, out huffedStruct);
                    }
                    if (huffResult != 0)
                    {
                        TraceLogger.Instance.WriteError("HuffTables failed: {0}", huffResult);
                        return false;
                    }
                    return true;
                }
            }
            catch (CCustomException e)
            {
                TraceLogger.Instance.WriteError("Exception #{0}: {1}", e.ErrorID, e);
                return false;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Exception: {0}", ex);
                return false;
            }
        }

        // frees up buffers allocated by the HuffTables callout - use when done with that 
        // memory forever
        public static unsafe void FreeHuff(HuffedStruct huff)
        {
            // The struct arrives by value, so the native side gets the address of this local copy.
            // What it frees are the buffers the copy points to, which are the same ones the
            // caller's struct holds.
            FreeTablesMemoryWrapper(&huff);
        }
    }
}
