/*
 * Carries the .txt file paths found by the enumerate-files request.
 */
using System;
using Sony.PS4.SaveData.FileOps;
 
public class ExampleEnumerateFilesResponse : FileOperationResponse
{
	public String[] files;
}
