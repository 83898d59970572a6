// Stand-in for DirectShow filters and pins: plain managed objects that pass a stream's bytes from
// pin to pin, with no media types, clock or threads.
using System;
using System.Collections.Generic;
using System.IO;

namespace DirectShowLib
{
    class Filter : IBaseFilter
    {
        const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);

        readonly List<Pin> pins = new List<Pin>();

        public Filter(string[] inputs, string[] outputs)
        {
            foreach (string name in inputs)
                pins.Add(new Pin(this, name, PinDirection.Input));
            foreach (string name in outputs)
                pins.Add(new Pin(this, name, PinDirection.Output));
        }

        public int EnumPins(out IEnumPins enumPins)
        {
            enumPins = new PinEnum(pins);
            return 0;
        }

        public int FindPin(string id, out IPin pin)
        {
            pin = pins.Find(p => p.Name == id);
            // This stub matches the pin's name, while DirectShow's FindPin matches the identifier
            // that IPin::QueryId reports, which a filter may set apart from its name.
            return pin == null ? VFW_E_NOT_FOUND : 0;
        }

        // What reaches an input goes on out of every connected output pin.
        public virtual void Receive(byte[] data)
        {
            foreach (Pin pin in pins)
                if (pin.Direction == PinDirection.Output && pin.Connected != null)
                    pin.Connected.Filter.Receive(data);
        }
    }

    class SourceFilter : Filter
    {
        readonly string fileName;

        public SourceFilter(string fileName)
            : base(new string[0], new[] { "DVR Out - 1", "DVR Out - 2", "DVR Out - 3" })
        {
            this.fileName = fileName;
        }

        // Sends the file's bytes, a block at a time, out of each connected output pin.
        public void Send()
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                byte[] buffer = new byte[1 << 16];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    Receive(buffer[..count]);
            }
        }
    }

    class FileWriter : Filter, IFileSinkFilter
    {
        string fileName;

        public FileWriter(string[] inputs)
            : base(inputs, new string[0])
        {
        }

        public int SetFileName(string fileName, object mediaType)
        {
            this.fileName = fileName;
            return 0;
        }

        public void Create()
        {
            File.WriteAllBytes(fileName, new byte[0]);
        }

        public override void Receive(byte[] data)
        {
            File.AppendAllBytes(fileName, data);
        }
    }

    class Pin : IPin
    {
        public readonly Filter Filter;
        public readonly string Name;
        public readonly PinDirection Direction;
        public Pin Connected;

        public Pin(Filter filter, string name, PinDirection direction)
        {
            Filter = filter;
            Name = name;
            Direction = direction;
        }

        public int QueryPinInfo(out PinInfo info)
        {
            info = new PinInfo { filter = Filter, dir = Direction, name = Name };
            return 0;
        }
    }

    class PinEnum : IEnumPins
    {
        readonly List<Pin> pins;
        int position;

        public PinEnum(List<Pin> pins)
        {
            this.pins = pins;
        }

        // Answers 0 (S_OK) when all the requested pins were copied, 1 (S_FALSE) otherwise.
        public int Next(int count, IPin[] pins, out int fetched)
        {
            fetched = 0;
            while (fetched < count && position < this.pins.Count)
                pins[fetched++] = this.pins[position++];
            return fetched == count ? 0 : 1;
        }
    }
}
