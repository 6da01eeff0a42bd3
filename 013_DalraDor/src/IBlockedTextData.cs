using System.Collections.Generic;

/// <summary>
/// Adds to ITextData a second way to address lines: a block index plus a line within that block.
/// GetSeekPosition maps a flat line number to that pair, and Seek takes the pair.
/// </summary>
public interface IBlockedTextData : ITextData
{
    /// <summary>
    /// テキストのブロック数
    /// </summary>
    int BlockCount { get; }
    /// <summary>
    /// 現在のテキストブロック
    /// </summary>
    int CurrentBlockIndex { get; }
    /// <summary>
    /// 現在のブロック内の行
    /// </summary>
    int CurrentBlockLine { get; }
    /// <summary>
    /// 行の取得
    /// </summary>
    /// <param name="blockIndex"></param>
    /// <param name="blockLine"></param>
    /// <returns></returns>
    string GetLine(int blockIndex, int blockLine);
    /// <summary>
    /// ブロック内の行を指定した長さ取得する
    /// </summary>
    /// <param name="blockIndex"></param>
    /// <param name="blockLine"></param>
    /// <param name="lineCount"></param>
    /// <returns></returns>
    List<string> GetBlockLines(int blockIndex, int blockLine, int lineCount = 0);

    /// <summary>
    /// 読む位置の設定
    /// </summary>
    /// <param name="blockIndex"></param>
    /// <param name="blockLine"></param>
    /// <returns></returns>
    bool Seek(int blockIndex, int blockLine);

    /// <summary>
    /// 指定した行からブロック番号を取得する
    /// </summary>
    /// <param name="lineNumber"></param>
    /// <param name="blockIndex"></param>
    /// <param name="blockLine"></param>
    /// <returns></returns>
    bool GetSeekPosition(int lineNumber, out int blockIndex, out int blockLine);

}
