/*
 * Message for the development pipe: a text message, string parameters and named byte arrays, with
 * helpers that store UTF-8 text and copy every entry of a SaveBuffer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DalraDor.File;

namespace DalraDor.Develop
{
    /// <summary>
    /// 開発ツールとパイプでやり取りするデータ
    /// メッセージ、文字列パラメータ、名前付きのバイト列を持つ
    /// </summary>
    public class PipedData
    {
        public string Message { get; set; } = "";

        public string[] Param { get; set; } = Array.Empty<string>();

        /// <summary>
        /// A key may map to null, and the indexer cannot tell such an entry apart from a missing
        /// key.
        /// </summary>
        public Dictionary<string, byte[]> Datas { get; private set; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// 名前の無いデータはnull
        /// </summary>
        public byte[] this[string name] => Datas.TryGetValue(name, out var data) ? data : null;

        public PipedData()
        {
        }

        public PipedData(string message, params string[] param)
        {
            Message = message;
            Param = param;
        }

        /// <summary>
        /// 文字列をUTF-8で格納する
        /// </summary>
        public void SetString(string name, string value)
        {
            // Null keeps the key with a null entry instead of removing it, and PipedCommon writes
            // that entry as length -1.
            Datas[name] = value == null ? null : Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// SaveBufferの各キーのデータをそのまま格納する
        /// </summary>
        public void FromSaveBuffer(SaveBuffer buffer)
        {
            foreach (var key in buffer.Keys)
            {
                Datas[key] = buffer[key];
            }
        }
    }
}
