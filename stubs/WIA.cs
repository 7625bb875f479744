// Stand-in for Windows' scanner library WIA (a COM component) and the scanner behind it, a device:
// the members that MelneVia's FrMain calls. A scanner is attached when the environment variable
// WIA_SCANNER_IMAGE names an image file, the page on the glass.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace WIA
{
    public enum WiaDeviceType { UnspecifiedDeviceType, ScannerDeviceType, CameraDeviceType, VideoDeviceType }

    public static class FormatID
    {
        public const string wiaFormatJPEG = "JPEG";
    }

    public class CommonDialog
    {
        /// <summary>Returns the scanner, and throws when none is attached, as the library does.</summary>
        public Device ShowSelectDevice(WiaDeviceType DeviceType, bool AlwaysSelectDevice, bool CancelError)
        {
            // This stub shows no dialog and ignores AlwaysSelectDevice and CancelError, whereas
            // WIA displays a device selection dialog.
            string page = Environment.GetEnvironmentVariable("WIA_SCANNER_IMAGE");
            if (DeviceType != WiaDeviceType.ScannerDeviceType || string.IsNullOrEmpty(page) || !File.Exists(page))
            {
                throw new System.Runtime.InteropServices.COMException("No device available", unchecked((int)0x80210015));
            }
            return new Device(new Item(page));
        }
    }

    public class Device
    {
        public readonly Items Items;

        internal Device(Item item)
        {
            Items = new Items(item);
        }
    }

    /// <summary>The scanner's items, numbered from 1.</summary>
    public class Items : IEnumerable
    {
        private readonly List<Item> _items = new List<Item>();

        internal Items(Item item)
        {
            _items.Add(item);
        }

        public Item this[int Index]
        {
            get { return _items[Index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class Property
    {
        public readonly string Name;
        private object _value;

        internal Property(string name, object value)
        {
            Name = name;
            _value = value;
        }

        public object get_Value()
        {
            return _value;
        }

        public void set_Value(ref object Value)
        {
            _value = Value;
        }
    }

    public class Item
    {
        public readonly List<Property> Properties = new List<Property>();
        private readonly string _page;

        internal Item(string page)
        {
            _page = page;
            // The item reports only these four properties, each starting from a fixed value. A WIA
            // scanner item carries many more, read from the device.
            foreach (string name in new[] { "Horizontal Resolution", "Vertical Resolution" })
            {
                Properties.Add(new Property(name, 100));
            }
            Properties.Add(new Property("Horizontal Extent", 850));
            Properties.Add(new Property("Vertical Extent", 1100));
        }

        private int Value(string name)
        {
            return Convert.ToInt32(Properties.Find(p => p.Name == name).get_Value());
        }

        /// <summary>Scans the page on the glass at the extents set, in pixels, and returns it as JPEG.</summary>
        public object Transfer(string FormatID)
        {
            // FormatID is ignored: the result here is always JPEG, whereas WIA transfers in the
            // format requested.
            int width = Value("Horizontal Extent");
            int height = Value("Vertical Extent");
            using (Image page = Image.FromFile(_page))
            using (Bitmap scan = new Bitmap(width, height))
            using (MemoryStream jpeg = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(scan))
                {
                    g.DrawImage(page, 0, 0, width, height);
                }
                scan.Save(jpeg, ImageFormat.Jpeg);
                return new ImageFile(width, height, jpeg.ToArray());
            }
        }
    }

    public class ImageFile
    {
        public readonly int Width;
        public readonly int Height;
        public readonly Vector FileData;

        internal ImageFile(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            FileData = new Vector(data);
        }
    }

    public class Vector
    {
        private readonly byte[] _data;

        internal Vector(byte[] data)
        {
            _data = data;
        }

        public object get_BinaryData()
        {
            return _data;
        }
    }
}
