/*
 * Adds saving to and loading from files, byte arrays or BinaryBuffer to a blocked text. Save and
 * Load go through BinaryPack and BinaryUnpack, which by default pass straight to BinaryStore and
 * BinaryLoad. Subclasses override those to add headers or encoding. The base BinaryStore and
 * BinaryLoad return false, so nothing can be saved or loaded until a subclass overrides them.
 */
using DalraDor.Utility;

namespace DalraDor.Script
{
    /**
        保存可能なテキストデータ.
        但し派生前に保存しても派生先オブジェクトでは読み込めないが保存は出来る。
    */
    public class SavableBlockedTextData<TBlock> : BlockedTextData<TBlock> where TBlock : class, ITextBlock
    {
        /// <summary>
        /// This is set only by the path and byte-array Load overloads, not by Load(BinaryBuffer).
        /// </summary>
        public bool IsLoadOK { get; protected set; }


        public bool Save(string path)
        {
            BinaryBuffer Buffer = new BinaryBuffer();
            if (BinaryPack(Buffer))
            {
                if (Buffer.Save(path))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the packed bytes, or null if packing failed.
        /// </summary>
        public byte[] Save()
        {
            BinaryBuffer Buffer = new BinaryBuffer();
            return BinaryPack(Buffer) ? Buffer.Save() : null;
        }



        public bool Load(string path)
        {
            BinaryBuffer FileBuffer = new BinaryBuffer();
            if (FileBuffer.Load(path))
            {
                if (Load(FileBuffer))
                {
                    IsLoadOK = true;
                    return true;
                }
            }

            IsLoadOK = false;
            return false;
        }

        public bool Load(byte[] data)
        {
            BinaryBuffer FileBuffer = new BinaryBuffer(data);
            IsLoadOK = Load(FileBuffer);
            return IsLoadOK;
        }

        /// <summary>
        /// Any exception during unpacking is reported as false, so malformed data does not throw.
        /// The object may then hold partly loaded blocks.
        /// </summary>
        public bool Load(BinaryBuffer buffer)
        {
            try
            {
                if (!BinaryUnpack(buffer))
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }



        protected virtual bool BinaryPack(BinaryBuffer buffer)
        {
            return BinaryStore(buffer);
        }

        protected virtual bool BinaryUnpack(BinaryBuffer buffer)
        {
            return BinaryLoad(buffer);
        }

        public virtual bool BinaryStore(BinaryBuffer buffer)
        {
            return false;
        }

        public virtual bool BinaryLoad(BinaryBuffer buffer)
        {
            return false;
        }
    }
}
