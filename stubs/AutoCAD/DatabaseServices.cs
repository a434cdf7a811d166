// Stands in for AutoCAD's Autodesk.AutoCAD.DatabaseServices namespace: typed values and the
// native result buffer chain that acedCmd walks.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class TypedValue
    {
        public TypedValue(int typeCode, object value) {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>
    /// UnmanagedObject lays the values out as the C struct resbuf: a next pointer, a short
    /// restype and the value, here the text as a UTF-8 char*.
    /// </summary>
    public class ResultBuffer : IDisposable
    {
        readonly List<TypedValue> values = new List<TypedValue>();
        readonly List<IntPtr> allocated = new List<IntPtr>();

        ~ResultBuffer() {
            Dispose();
        }

        public void Dispose() {
            allocated.ForEach(Marshal.FreeHGlobal);
            allocated.Clear();
            GC.SuppressFinalize(this);
        }

        public void Add(TypedValue value) {
            values.Add(value);
        }

        public IntPtr UnmanagedObject {
            get {
                IntPtr head = IntPtr.Zero;
                for (int i = values.Count - 1; i >= 0; i--) {
                    byte[] text = Encoding.UTF8.GetBytes(Convert.ToString(values[i].Value) + "\0");
                    IntPtr value = Alloc(text.Length);
                    Marshal.Copy(text, 0, value, text.Length);
                    IntPtr node = Alloc(3 * IntPtr.Size);
                    Marshal.WriteIntPtr(node, 0, head);
                    Marshal.WriteInt16(node, IntPtr.Size, values[i].TypeCode);
                    Marshal.WriteIntPtr(node, 2 * IntPtr.Size, value);
                    head = node;
                }
                return head;
            }
        }

        IntPtr Alloc(int size) {
            IntPtr p = Marshal.AllocHGlobal(size);
            allocated.Add(p);
            return p;
        }
    }
}
