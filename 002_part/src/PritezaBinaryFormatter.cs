using System;

//#######################################################################################################
//
//  header format:
//  | arrangement (implicit) | bit size | variable                   |
//  +------------------------+----------+----------------------------+
//  | 0                      | 8        | header identifier (0x03)   |
//  | 1                      | 32       | header size (implicit 16)  |
//  | 5                      | 32       | implicit platform type (0) |
//  | 9                      | 32       | implicit register date     |   
//  | 13                     | 32       | version counter            |
//  | 17                     | 00       | save data start            |
//
public sealed class PritezaBinaryFormatter : DefaultSaveFormatterBinary
{
  /// <summary>
  /// The file is 1 identifier byte, then four uints (16 bytes), then the base formatter's data.
  /// </summary>
  private const byte SAVE_FILE_VERSION_CODE = 3;
  private const int HEADER_SIZE = 16;

  public override byte[] format(DefaultSaveFile save_file)
  {
    // Example: 100 bytes of save data give a 117-byte file. The counter is written before it is
    // incremented.
    byte[] raw_data = base.format(save_file);
    int pos = 0;
    byte[] combined_data = new byte[(raw_data.Length + 1 + HEADER_SIZE)];

    // Set the header identifier
    combined_data[pos] = SAVE_FILE_VERSION_CODE;
    pos++;

    byte[] header = create_file_header();
    Buffer.BlockCopy(header, 0, combined_data, pos, header.Length);
    pos += header.Length;

    // Append the raw save file data after the header
    Buffer.BlockCopy(raw_data, 0, combined_data, pos, raw_data.Length);
    pos += raw_data.Length;

    PritezaSaveHelper.SaveFileCounter++;
    return combined_data;
  }

  public override DefaultSaveFile unformat(byte[] raw_bytes)
  {
    uint[] header_values = new uint[4];
    // Reads the four uints that follow the identifier byte. Neither the identifier nor the stored
    // header size is checked, and input shorter than 17 bytes throws.
    Buffer.BlockCopy(raw_bytes, 1     , header_values, 0, HEADER_SIZE);

    // Numbering continues from the loaded file: a file saved with counter 7 makes the next save
    // write 8.
    PritezaSaveHelper.SaveFileCounter = header_values[3] + 1;

    // Strip out the header data (may need to be updated if header ever changes sizes)
    byte[] stripped_data = new byte[raw_bytes.Length - (HEADER_SIZE + sizeof(byte))];
    Buffer.BlockCopy(raw_bytes, 1 + HEADER_SIZE, stripped_data, 0, stripped_data.Length);

    return base.unformat(stripped_data);
  }

  private static byte[] create_file_header()
  {
    uint[] header_values = new uint[4];
    header_values[0] = HEADER_SIZE;
    header_values[1] = 0;                                // PlatformType
    header_values[2] = 0;                                // time serialized in milliseconds
    header_values[3] = PritezaSaveHelper.SaveFileCounter;  // file index counter

    byte[] header = new byte[HEADER_SIZE];
    // Buffer.BlockCopy copies raw memory, so each uint is stored in the machine's byte order.
    Buffer.BlockCopy(header_values, 0, header, 0, HEADER_SIZE);
    return header;
  }
}
