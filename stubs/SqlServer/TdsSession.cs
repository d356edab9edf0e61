// Part of the SQL Server stand-in: one client connection, from PRELOGIN to its last request.
// Message and token layouts follow Microsoft's MS-TDS specification.
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServer
{
    public class TdsSession
    {
        // Packet types
        const byte SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04, Attention = 0x06, Login7 = 0x10, TransactionManager = 0x0E, PreLogin = 0x12;
        // Packet status bits
        const byte EndOfMessage = 0x01, ResetConnection = 0x08, ResetConnectionSkipTran = 0x10;
        // DONE status bits
        const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneInTransaction = 0x04, DoneCount = 0x10, DoneAttention = 0x20;
        // SQL_Latin1_General_CP1_CI_AS
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly TcpClient client;
        readonly string postgreSql;
        NetworkStream stream;
        int packetSize = 4096;
        NpgsqlConnection connection;
        NpgsqlTransaction transaction;
        long transactionId;

        public TdsSession(TcpClient client, string postgreSql)
        {
            this.client = client;
            this.postgreSql = postgreSql;
        }

        public void Run()
        {
            try
            {
                using (client)
                {
                    stream = client.GetStream();
                    byte type, status;
                    byte[] message;
                    while ((message = ReadMessage(out type, out status)) != null)
                    {
                        TdsWriter response = new TdsWriter();
                        // A reset only rolls back an open transaction here, even for the reset
                        // that asks to keep it, while SQL Server also clears session state such as
                        // temporary tables and SET options and keeps the transaction when told to
                        // skip it.
                        if ((status & (ResetConnection | ResetConnectionSkipTran)) != 0)
                        {
                            Reset();
                            // ENVCHANGE 18: the reset is acknowledged.
                            response.Byte(0xE3).UShort(3).Byte(18).Byte(0).Byte(0);
                        }
                        switch (type)
                        {
                            case PreLogin: WritePreLogin(response); break;
                            case Login7: HandleLogin(new TdsReader(message), response); break;
                            case SqlBatch: HandleBatch(new TdsReader(message), response); break;
                            case Rpc: HandleRpc(new TdsReader(message), response); break;
                            case TransactionManager: HandleTransaction(new TdsReader(message), response); break;
                            // Requests are read one at a time, so an attention is seen only after
                            // the previous response has gone out and cancels nothing, while SQL
                            // Server stops the request that is running.
                            case Attention: WriteDone(response, 0xFD, DoneAttention, -1); break;
                            default: throw new InvalidDataException("Unsupported TDS packet type " + type);
                        }
                        Send(response);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            finally
            {
                Reset();
                connection?.Dispose();
            }
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            type = status = 0;
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadExactly(header)) return null;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(body)) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & EndOfMessage) != 0) return message.ToArray();
            }
        }

        bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        void Send(TdsWriter response)
        {
            byte[] data = response.ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = TabularResult;
                packet[1] = last ? EndOfMessage : (byte)0;
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < data.Length);
        }

        void Reset()
        {
            if (transaction != null)
            {
                try { transaction.Rollback(); } catch (Exception) { }
                transaction = null;
            }
        }

        #region Login

        static void WritePreLogin(TdsWriter response)
        {
            // VERSION (6 bytes), ENCRYPTION = not supported, INSTOPT, THREADID, MARS = off.
            byte[][] options =
            {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0 }
            };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                response.Byte((byte)i).Byte((byte)(offset >> 8)).Byte((byte)offset).Byte(0).Byte((byte)options[i].Length);
                offset += options[i].Length;
            }
            response.Byte(0xFF);
            foreach (byte[] option in options) response.Bytes(option);
        }

        void HandleLogin(TdsReader login, TdsWriter response)
        {
            login.Position = 8;
            int requestedPacketSize = login.Int();
            login.Position = 68;
            int databaseOffset = login.UShort(), databaseLength = login.UShort();
            login.Position = databaseOffset;
            string database = login.Unicode(databaseLength);

            // The user name and password in the login are never read, and a login succeeds
            // whenever this PostgreSQL connection opens, while SQL Server checks the credentials.
            connection = new NpgsqlConnection(postgreSql);
            connection.Open();

            if (requestedPacketSize >= 512 && requestedPacketSize <= 32767) packetSize = requestedPacketSize;
            // The database named in the login is only echoed back; the connection stays on the
            // database of the PostgreSQL connection string.
            WriteEnvChange(response, 1, string.IsNullOrEmpty(database) ? connection.Database : database, "master");
            TdsWriter collation = new TdsWriter().Byte(7).Byte((byte)Collation.Length).Bytes(Collation).Byte(0);
            response.Byte(0xE3).UShort(collation.Length).Bytes(collation.ToArray());
            // The server name and version in this acknowledgment are fixed values, whatever
            // database stands behind it.
            TdsWriter ack = new TdsWriter().Byte(1).Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }).BVarChar("Microsoft SQL Server").Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            response.Byte(0xAD).UShort(ack.Length).Bytes(ack.ToArray());
            WriteEnvChange(response, 4, packetSize.ToString(), "4096");
            WriteDone(response, 0xFD, DoneFinal, -1);
        }

        static void WriteEnvChange(TdsWriter response, byte type, string newValue, string oldValue)
        {
            TdsWriter change = new TdsWriter().Byte(type).BVarChar(newValue).BVarChar(oldValue);
            response.Byte(0xE3).UShort(change.Length).Bytes(change.ToArray());
        }

        #endregion

        #region Requests

        static void SkipAllHeaders(TdsReader request)
        {
            int totalLength = request.Int();
            request.Position += totalLength - 4;
        }

        void HandleBatch(TdsReader request, TdsWriter response)
        {
            SkipAllHeaders(request);
            string text = request.Unicode(request.Remaining / 2);
            Execute(response, TSql.ToPostgreSql(text, null), new List<Parameter>(), false);
        }

        void HandleRpc(TdsReader request, TdsWriter response)
        {
            SkipAllHeaders(request);
            int nameLength = request.UShort();
            string procedure;
            if (nameLength == 0xFFFF)
            {
                int procId = request.UShort();
                // 10 is sp_executesql; the client sends no other procedure by id.
                if (procId != 10) throw new InvalidDataException("Unsupported procedure id " + procId);
                procedure = "sp_executesql";
            }
            else
            {
                procedure = request.Unicode(nameLength);
            }
            request.UShort(); // option flags

            List<Parameter> parameters = new List<Parameter>();
            while (request.Remaining > 0 && request.Peek() < 0x80)
            {
                parameters.Add(Parameter.Read(request));
            }

            string sql;
            if (procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                string statement = (string)parameters[0].Value;
                // The statement and the declaration of its parameters come first.
                parameters.RemoveRange(0, Math.Min(2, parameters.Count));
                sql = TSql.ToPostgreSql(statement, parameters);
            }
            else
            {
                sql = TSql.ProcedureCall(procedure, parameters);
            }
            Execute(response, sql, parameters, true);
        }

        void HandleTransaction(TdsReader request, TdsWriter response)
        {
            SkipAllHeaders(request);
            int requestType = request.UShort();
            TdsWriter change = new TdsWriter();
            switch (requestType)
            {
                // The isolation level and name that a begin request carries are not read and play
                // no part here, while SQL Server applies them.
                case 5: // TM_BEGIN_XACT
                    transaction = connection.BeginTransaction();
                    transactionId++;
                    change.Byte(8).Byte(8).Long(transactionId).Byte(0);
                    break;
                case 7: // TM_COMMIT_XACT
                    transaction.Commit();
                    transaction = null;
                    change.Byte(9).Byte(0).Byte(8).Long(transactionId);
                    break;
                case 8: // TM_ROLLBACK_XACT
                    transaction.Rollback();
                    transaction = null;
                    change.Byte(10).Byte(0).Byte(8).Long(transactionId);
                    break;
                default:
                    throw new InvalidDataException("Unsupported transaction manager request " + requestType);
            }
            response.Byte(0xE3).UShort(change.Length).Bytes(change.ToArray());
            WriteDone(response, 0xFD, DoneFinal, -1);
        }

        #endregion

        #region Execution

        void Execute(TdsWriter response, string sql, List<Parameter> parameters, bool rpc)
        {
            ushort inTransaction = transaction != null ? DoneInTransaction : (ushort)0;
            try
            {
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection, transaction))
                {
                    foreach (Parameter parameter in parameters) command.Parameters.Add(parameter.ToNpgsql());
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        long count = -1, affected = -1;
                        do
                        {
                            if (reader.FieldCount > 0 && reader.GetDataTypeName(0) != "void")
                            {
                                count = ResultSet.Write(response, reader);
                                affected = -1;
                                if (rpc) WriteDone(response, 0xFF, (ushort)(DoneMore | inTransaction), count, true);
                            }
                            else
                            {
                                while (reader.Read()) { }
                                // A procedure that returns nothing reports no count.
                                count = affected = reader.FieldCount == 0 ? reader.RecordsAffected : -1;
                            }
                        } while (reader.NextResult());
                        if (rpc)
                        {
                            if (affected >= 0) WriteDone(response, 0xFF, (ushort)(DoneMore | inTransaction), affected);
                            // The return status is always 0, while SQL Server sends the value that
                            // the procedure returned.
                            response.Byte(0x79).Int(0); // RETURNSTATUS
                            WriteDone(response, 0xFE, inTransaction, -1);
                        }
                        else
                        {
                            WriteDone(response, 0xFD, inTransaction, count, affected < 0);
                        }
                    }
                }
            }
            catch (Exception e) when (e is NpgsqlException || e is InvalidCastException || e is FormatException)
            {
                WriteError(response, e);
                WriteDone(response, rpc ? (byte)0xFE : (byte)0xFD, (ushort)(DoneError | inTransaction), -1);
            }
        }

        static void WriteError(TdsWriter response, Exception e)
        {
            // Severity is always 16, and state and line are always 1; the number is 50000 unless
            // the SQLSTATE gives one of 50000 or more, while SQL Server sends each error's own
            // number, severity and line.
            int number = 50000;
            string message = e.Message;
            if (e is PostgresException pe)
            {
                message = pe.MessageText;
                // An error raised by the schema with a five-digit number as its SQLSTATE keeps
                // that number, as RAISERROR(number, ...) does on SQL Server.
                if (int.TryParse(pe.SqlState, out int raised) && raised >= 50000) number = raised;
            }
            Console.Error.WriteLine("error " + number + ": " + message);
            TdsWriter error = new TdsWriter().Int(number).Byte(1).Byte(16).USVarChar(message).BVarChar("SqlServer").BVarChar("").Int(1);
            response.Byte(0xAA).UShort(error.Length).Bytes(error.ToArray());
        }

        /// <summary>The client counts the rows of a DONE as affected unless its command is a SELECT.</summary>
        static void WriteDone(TdsWriter response, byte token, ushort status, long count, bool select = false)
        {
            if (count >= 0) status |= DoneCount;
            response.Byte(token).UShort(status).UShort(select ? 0xC1 : 0xC5).Long(Math.Max(count, 0));
        }

        #endregion
    }
}
