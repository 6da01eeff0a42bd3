/*
 * Lists every .txt file under a mounted save-data directory, including subdirectories, and stores
 * their paths on the matching enumerate-files response object.
 */
using System;
using System.IO;
using Sony.PS4.SaveData;
using Sony.PS4.SaveData.FileOps;
using Sony.PS4.SaveData.Mounting;
 
public class ExampleEnumerateFilesRequest : FileOperationRequest
{
	public override void DoFileOperations(MountPoint mp, FileOperationResponse response)
	{
		ExampleEnumerateFilesResponse objectResponse = response as ExampleEnumerateFilesResponse;
		System.String mountPath = mp.PathName.Data;
		objectResponse.files = Directory.GetFiles(mountPath, "*.txt", SearchOption.AllDirectories);
	}
}
