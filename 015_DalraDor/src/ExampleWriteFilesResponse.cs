/*
 * File-operation response carrying a timestamp and a 64-bit total byte count.
 */
using System;
using Sony.PS4.SaveData.FileOps;
 
public class ExampleWriteFilesResponse : FileOperationResponse
{
	public DateTime lastWriteTime;
	public Int64 totalFileSizeWritten;
}
