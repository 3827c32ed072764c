// Stand-in for Android.Nfc and Android.Nfc.Tech: the phone's NFC adapter (present/on as Android.StandIn.Phone says),
// foreground dispatch, and tags that hold an NDEF message in memory and can be written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.Nfc
{
    public class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";

        static readonly NfcAdapter adapter = new NfcAdapter();
        static (Activity Activity, PendingIntent Intent, IntentFilter[] Filters, string[][] TechLists)? dispatch;

        public static NfcAdapter GetDefaultAdapter(Context context) => Phone.NfcPresent ? adapter : null;

        public bool IsEnabled => Phone.NfcEnabled;

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            if (!activity.IsResumed)
                throw new Java.Lang.IllegalStateException("Foreground dispatch can only be enabled when your activity is resumed");
            dispatch = (activity, intent, filters, techLists);
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            if (dispatch?.Activity == activity)
                dispatch = null;
        }

        internal static void StopDispatch() => dispatch = null;

        /// <summary>A tag comes near: with foreground dispatch on (no filters) the activity gets ACTION_TAG_DISCOVERED
        /// through its PendingIntent, i.e. OnNewIntent of the running activity (SingleTop).</summary>
        internal static bool Dispatch(Tag tag)
        {
            if (!Phone.NfcEnabled || dispatch == null || !dispatch.Value.Activity.IsResumed)
                return false;
            var intent = new Intent(dispatch.Value.Intent.Intent.ComponentType == null ? null : Application.Context, dispatch.Value.Intent.Intent.ComponentType)
                .AddFlags(dispatch.Value.Intent.Intent.Flags)
                .SetAction(dispatch.Value.Filters == null ? ActionTagDiscovered : ActionTechDiscovered)
                .PutExtra(ExtraTag, tag);
            if (tag.Content != null)
                intent.PutExtra(ExtraNdefMessages, new IParcelable[] { tag.Content });
            Phone.StartActivity(intent);
            return true;
        }
    }

    /// <summary>A tag: an NDEF message (or none), its capacity, and whether it takes writes.</summary>
    public class Tag : Java.Lang.Object, IParcelable
    {
        public Tag(NdefMessage content, int maxSize = 137, bool writable = true)
        {
            Content = content;
            MaxSize = maxSize;
            Writable = writable;
        }

        public NdefMessage Content { get; internal set; }
        public int MaxSize { get; }
        public bool Writable { get; }
    }

    public class NdefMessage : Java.Lang.Object, IParcelable
    {
        readonly NdefRecord[] records;

        public NdefMessage(NdefRecord[] records) => this.records = records;

        public NdefRecord[] GetRecords() => records;

        /// <summary>The message as NDEF bytes (short records).</summary>
        public byte[] ToByteArray()
        {
            var bytes = new MemoryStream();
            for (int i = 0; i < records.Length; i++)
            {
                var r = records[i];
                bool shortRecord = r.Payload.Length < 256;
                byte header = (byte)(r.Tnf & 7);
                if (i == 0) header |= 0x80;
                if (i == records.Length - 1) header |= 0x40;
                if (shortRecord) header |= 0x10;
                if (r.Id.Length > 0) header |= 0x08;
                bytes.WriteByte(header);
                bytes.WriteByte((byte)r.Type.Length);
                if (shortRecord)
                    bytes.WriteByte((byte)r.Payload.Length);
                else
                    bytes.Write(BitConverter.GetBytes(r.Payload.Length).Reverse().ToArray());
                if (r.Id.Length > 0)
                    bytes.WriteByte((byte)r.Id.Length);
                bytes.Write(r.Type);
                bytes.Write(r.Id);
                bytes.Write(r.Payload);
            }
            return bytes.ToArray();
        }
    }

    public class NdefRecord : Java.Lang.Object
    {
        public const short TnfEmpty = 0;
        public const short TnfWellKnown = 1;
        public static readonly byte[] RtdUri = { (byte)'U' };

        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            Tnf = tnf;
            Type = type ?? Array.Empty<byte>();
            Id = id ?? Array.Empty<byte>();
            Payload = payload ?? Array.Empty<byte>();
        }

        public short Tnf { get; }
        public byte[] Type { get; }
        public byte[] Id { get; }
        internal byte[] Payload { get; }

        public byte[] GetPayload() => Payload;
    }
}

namespace Android.Nfc.Tech
{
    public class Ndef : Java.Lang.Object
    {
        readonly Tag tag;
        bool connected;

        Ndef(Tag tag) => this.tag = tag;

        /// <summary>Ndef technology of the tag (null for a tag that is not NDEF formatted: no message and no room).</summary>
        public static Ndef Get(Tag tag) => tag.MaxSize > 0 ? new Ndef(tag) : null;

        public void Connect() => connected = true;

        public bool IsWritable => Check() && tag.Writable;

        public int MaxSize => Check() ? tag.MaxSize : 0;

        public void WriteNdefMessage(NdefMessage msg)
        {
            Check();
            if (!tag.Writable)
                throw new Java.IO.IOException("Tag is read-only");
            if (msg.ToByteArray().Length > tag.MaxSize)
                throw new Java.IO.IOException("Message too large");
            tag.Content = msg;
        }

        public void Close() => connected = false;

        bool Check() => connected ? true : throw new Java.Lang.IllegalStateException("Call connect() first!");
    }
}
