/*
 * File-operation response carrying two string fields and one byte array.
 */
using Sony.PS4.SaveData.FileOps;
 
public class ExampleReadFilesResponse : FileOperationResponse
{
	public string myTestData;
	public string myOtherTestData;
	public byte[] largeData;
}
