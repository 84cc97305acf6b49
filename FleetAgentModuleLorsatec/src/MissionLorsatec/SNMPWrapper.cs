using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MissionLorsatec
{
    /// <summary>
    /// SNMP v2c client over UDP port 161 (GET and GETNEXT, BER encoded), for the HP Insight agent
    /// </summary>
    public class SNMPWrapper
    {
        protected string host;
        protected string community;
        protected string lastError;
        protected int requestId;
        /// <summary>
        /// Applies to the receive only. Each request sends one datagram and never resends, so a
        /// lost packet fails after this many milliseconds.
        /// </summary>
        public int timeoutMs = 2000;

        public SNMPWrapper(string host, string community)
        {
            this.host = host;
            this.community = community;
            lastError = "";
        }

        public string getLastError()
        {
            return lastError;
        }

        /// <summary>
        /// true when the agent answers (sysUpTime.0)
        /// </summary>
        public bool isConnected()
        {
            // 0xA0 is the GET PDU. Any failure, including a timeout, an error status or a
            // noSuchObject answer, counts as not connected.
            return request(0xA0, "1.3.6.1.2.1.1.3.0") != null;
        }

        /// <summary>
        /// the value of oid as text, null on failure; for a scalar or column named without its index,
        /// the first value under it
        /// </summary>
        public string getSingle(string oid)
        {
            // An exact GET comes first. If it yields nothing, GETNEXT supplies the first value
            // under oid, which covers scalars named without ".0".
            KeyValuePair<string, string>? answer = request(0xA0, oid);
            if (answer == null)
            {
                answer = request(0xA1, oid);
                // The trailing dot keeps a sibling from matching. For oid "1.3.6.1.2.1.1.3", the
                // key "1.3.6.1.2.1.1.3.0" passes but "1.3.6.1.2.1.1.30" does not.
                if (answer != null && !answer.Value.Key.StartsWith(oid + "."))
                    answer = null;
            }
            return answer == null ? null : answer.Value.Value;
        }

        /// <summary>
        /// the values of a table column: index (the OID's part after the column) and value, walking with GETNEXT
        /// </summary>
        public List<KeyValuePair<string, string>> getColumn(string columnOid)
        {
            List<KeyValuePair<string, string>> column = new List<KeyValuePair<string, string>>();
            string oid = columnOid;
            // The step cap ends the walk if an agent keeps answering inside the column without
            // ever leaving it.
            for (int i = 0; i < 10000; i++)
            {
                KeyValuePair<string, string>? next = request(0xA1, oid);
                if (next == null || !next.Value.Key.StartsWith(columnOid + "."))
                    break;
                oid = next.Value.Key;
                // The index is the key without the column prefix and its dot. Column "1.2.3" with
                // key "1.2.3.4.1" gives index "4.1".
                column.Add(new KeyValuePair<string, string>(oid.Substring(columnOid.Length + 1), next.Value.Value));
            }
            return column;
        }

        protected KeyValuePair<string, string>? request(byte pduType, string oid)
        {
            try
            {
                // Only IPv4 is used. First throws when the host has no IPv4 address, and that ends
                // up as null with lastError set.
                IPAddress address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                // The id is unique per instance and per request. decodeResponse rejects an answer
                // carrying any other id.
                int id = ++requestId;
                // A request varbind carries the OID with an empty NULL value (05 00).
                byte[] varbind = tlv(0x30, tlv(0x06, encodeOid(oid)).Concat(new byte[] { 0x05, 0x00 }).ToArray());
                // The PDU holds request-id, error-status 0, error-index 0 and the varbind list, in
                // that order.
                byte[] pdu = tlv(pduType, tlv(0x02, integer(id)).Concat(tlv(0x02, integer(0))).Concat(tlv(0x02, integer(0))).Concat(tlv(0x30, varbind)).ToArray());
                // Version 1 selects SNMP v2c. The community is sent as ASCII bytes.
                byte[] message = tlv(0x30, tlv(0x02, integer(1)).Concat(tlv(0x04, Encoding.ASCII.GetBytes(community))).Concat(pdu).ToArray());
                using (UdpClient udp = new UdpClient(AddressFamily.InterNetwork))
                {
                    // When nothing arrives in time, Receive throws a SocketException, so the
                    // request returns null.
                    udp.Client.ReceiveTimeout = timeoutMs;
                    udp.Send(message, message.Length, new IPEndPoint(address, 161));
                    IPEndPoint from = null;
                    // Only the first datagram is read, and its sender is not compared with
                    // address.
                    byte[] response = udp.Receive(ref from);
                    return decodeResponse(response, id);
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here: DNS, socket, timeout, malformed data, wrong id or an
                // error status. Callers get null and can read the message through getLastError.
                lastError = ex.Message;
                return null;
            }
        }

        protected KeyValuePair<string, string>? decodeResponse(byte[] data, int id)
        {
            int pos = 0;
            // The message holds version, community and PDU, so the PDU is child 2.
            List<Tuple<byte, byte[]>> message = children(read(data, ref pos).Item2);
            List<Tuple<byte, byte[]>> pdu = children(message[2].Item2);
            if (decodeInteger(pdu[0].Item2) != id)
                throw new InvalidOperationException("SNMP response to another request");
            long errorStatus = decodeInteger(pdu[1].Item2);
            if (errorStatus != 0)
                throw new InvalidOperationException("SNMP error status " + errorStatus);
            // Only the first varbind is read, since each request carries exactly one.
            List<Tuple<byte, byte[]>> varbind = children(children(pdu[3].Item2)[0].Item2);
            byte type = varbind[1].Item1;
            // These are the v2c exception values noSuchObject (0x80), noSuchInstance (0x81) and
            // endOfMibView (0x82). Throwing turns them into null answers.
            if (type == 0x80 || type == 0x81 || type == 0x82)
                throw new InvalidOperationException(type == 0x82 ? "SNMP end of MIB view" : "SNMP no such object");
            return new KeyValuePair<string, string>(decodeOid(varbind[0].Item2), valueText(type, varbind[1].Item2));
        }

        protected static string valueText(byte type, byte[] value)
        {
            switch (type)
            {
                case 0x02: return decodeInteger(value).ToString();
                case 0x06: return decodeOid(value);
                // IpAddress values are printed as dotted bytes.
                case 0x40: return string.Join(".", value.Select(b => b.ToString()));
                case 0x41: case 0x42: case 0x43: case 0x46:
                    // Counter32, Gauge32, TimeTicks and Counter64 are unsigned big-endian. Bytes
                    // 01 00 give "256".
                    return value.Aggregate(0UL, (n, b) => (n << 8) | b).ToString();
                case 0x04:
                    // Printable ASCII stays text. Anything else becomes hex pairs, for example
                    // bytes 00 1A become "00 1A".
                    if (value.All(b => (b >= 0x20 && b < 0x7F) || b == '\t' || b == '\r' || b == '\n'))
                        return Encoding.ASCII.GetString(value);
                    return string.Join(" ", value.Select(b => b.ToString("X2")));
                // Other types, such as NULL, become an empty string.
                default: return "";
            }
        }

        protected static byte[] tlv(byte tag, byte[] value)
        {
            List<byte> bytes = new List<byte> { tag };
            // Lengths under 128 take one byte. Longer ones use the long form: 300 bytes give 82 01
            // 2C.
            if (value.Length < 0x80)
                bytes.Add((byte)value.Length);
            else
            {
                // On a little-endian machine, Reverse yields big-endian order, and leading zero
                // bytes are dropped.
                byte[] length = BitConverter.GetBytes(value.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                bytes.Add((byte)(0x80 | length.Length));
                bytes.AddRange(length);
            }
            bytes.AddRange(value);
            return bytes.ToArray();
        }

        protected static Tuple<byte, byte[]> read(byte[] data, ref int pos)
        {
            byte tag = data[pos++];
            // With the high bit set, the low 7 bits give how many length bytes follow.
            int length = data[pos++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | data[pos++];
            }
            byte[] value = new byte[length];
            Array.Copy(data, pos, value, 0, length);
            pos += length;
            return Tuple.Create(tag, value);
        }

        protected static List<Tuple<byte, byte[]>> children(byte[] data)
        {
            List<Tuple<byte, byte[]>> list = new List<Tuple<byte, byte[]>>();
            int pos = 0;
            while (pos < data.Length)
                list.Add(read(data, ref pos));
            return list;
        }

        protected static byte[] integer(long value)
        {
            List<byte> bytes = BitConverter.GetBytes(value).Reverse().ToList();
            // Redundant leading 00 or FF bytes are dropped while the sign bit is kept. 1 gives 01,
            // 128 gives 00 80 and -1 gives FF.
            while (bytes.Count > 1 && ((bytes[0] == 0 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
                bytes.RemoveAt(0);
            return bytes.ToArray();
        }

        protected static long decodeInteger(byte[] value)
        {
            // A high first bit makes the value negative through sign extension, so FF decodes to
            // -1.
            long n = (value.Length > 0 && value[0] >= 0x80) ? -1 : 0;
            foreach (byte b in value)
                n = (n << 8) | b;
            return n;
        }

        protected static byte[] encodeOid(string oid)
        {
            uint[] parts = oid.Trim('.').Split('.').Select(uint.Parse).ToArray();
            // The first two arcs share one byte as 40*a+b, so "1.3" becomes 43 (0x2B). An OID with
            // fewer than two arcs throws.
            List<byte> bytes = new List<byte> { (byte)(parts[0] * 40 + parts[1]) };
            foreach (uint part in parts.Skip(2))
            {
                // Each later arc is base-128, with the high bit set on every byte but the last.
                // 232 becomes 81 68.
                List<byte> encoded = new List<byte> { (byte)(part & 0x7F) };
                for (uint rest = part >> 7; rest > 0; rest >>= 7)
                    encoded.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                bytes.AddRange(encoded);
            }
            return bytes.ToArray();
        }

        protected static string decodeOid(byte[] value)
        {
            // This reverses the first-byte packing: 43 gives arcs 1 and 3.
            List<ulong> parts = new List<ulong> { (ulong)(value[0] / 40), (ulong)(value[0] % 40) };
            ulong n = 0;
            for (int i = 1; i < value.Length; i++)
            {
                n = (n << 7) | (uint)(value[i] & 0x7F);
                if ((value[i] & 0x80) == 0)
                {
                    parts.Add(n);
                    n = 0;
                }
            }
            return string.Join(".", parts);
        }
    }
}
