/*
 * Script parameter holder whose constructor and Clear do nothing.
 */
using System.Data.Common;
using DalraDor;
using DalraDor.File;
using UnityEngine;

namespace DalraDor.Script
{
    public class PythonParam
    {
        public PythonParam() { }

        public void Clear() {}
    }
}
