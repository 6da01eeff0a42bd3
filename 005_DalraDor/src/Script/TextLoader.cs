/*
 * Base text loader whose Load always records an error and returns null.
 */
namespace DalraDor.Script
{
	public class TextLoader : CompilerBase
	{
		public TextLoader()
		{
		}

		public virtual string Load(string tagName, string fileName)
		{
			// ファイルで渡さないとだめ
			AddError("テキストローダーが正しく指定されていません");
			return null;
		}
	}
}
