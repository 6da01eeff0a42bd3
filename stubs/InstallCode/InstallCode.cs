// Stand-in for the genuine-install check library (InstallCode), which cannot be had here.
// It always refuses: no key is known or made, so no install counts as genuine.
public static class InstallCode
{
	public static bool CheckGenuineInstall(string key) => false;
}
