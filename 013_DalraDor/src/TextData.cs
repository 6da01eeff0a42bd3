using System.Collections.Generic;

/// <summary>
/// テキストデータのインターフェース
/// </summary>
public interface ITextData
{
    /// <summary>
    /// 総行数
    /// </summary>
    public int TextCount { get; }
    /// <summary>
    /// 現在行
    /// </summary>
    public int CurrentLine { get; }
    /// <summary>
    /// 終端に達成したか
    /// </summary>
    public bool IsEnd { get; }

    /// <summary>
    /// 現在行の取得
    /// </summary>
    /// <returns></returns>
    public string GetLine();
    /// <summary>
    /// 指定行の取得
    /// </summary>
    /// <param name="lineNumber"></param>
    /// <returns></returns>
    public string GetLine(int lineNumber);
    /// <summary>
    /// 指定行の取得と同時に行を進める
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public bool GetLine(out string text);
    /// <summary>
    /// 指定した長さの行を取得する
    /// </summary>
    /// <param name="lineNumber"></param>
    /// <param name="lineCount"></param>
    /// <returns></returns>
    public List<string> GetLines(int lineNumber, int lineCount);

    /// <summary>
    /// 行を進める
    /// </summary>
    /// <param name="stepLine"></param>
    /// <returns></returns>
    public bool StepLine(int stepLine = 1);

    /// <summary>
    /// 読み込み位置の変更
    /// </summary>
    /// <param name="lineNumber"></param>
    /// <returns></returns>
    public bool Seek(int lineNumber);
}

/// <summary>
/// One block of lines, read by index through Text, with TextCount giving the number of lines in the
/// block. IBlockedTextData addresses its lines by block index and block line, while ITextData uses
/// flat line numbers across the whole text.
/// </summary>
public interface ITextBlock
{
    /// <summary>
    /// 指定番号の行の文字列
    /// </summary>
    /// <param name="line"></param>
    /// <returns></returns>
    public string Text(int line);
    /// <summary>
    /// ブロック内の行数
    /// </summary>
    public int TextCount { get; }
}
