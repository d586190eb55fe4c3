// Stand-in for the WCF app server behind IDataBridgeService, which can't be had: a console program run under
// Mono (`mono AppServer.exe <base address> <outbox folder>`) that hosts the contract over net.tcp at <base>KBiMaefe,
// one instance per session (the logged-in user and the company), with its data in one in-memory SQLite database
// shared by all sessions and its mail written as .eml files into the outbox folder.
// It covers the gaps of Mono's WCF host: it ignores [ServiceKnownType(typeof(object[]))] on synchronous
// operations (KnownArrays adds object[] to every operation's serializer); its fault replies carry no
// RelatesTo header, which the .NET client needs to match them (RelatesToInspector sets it); and it sees an
// operation's FaultException wrapped in a TargetInvocationException, so it replies with an internal error in
// place of the fault's text unless IncludeExceptionDetailInFaults is set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KBiMaefeBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IDataBridgeService
    {
        static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
        static string Outbox;
        string user, company;

        static void Main(string[] args)
        {
            Outbox = Directory.CreateDirectory(args[1]).FullName;
            Db.Open();
            object[] rows;
            Run("create table salidas (programa, usuario, empresa, fecha); create table programas (codigo, ruta);"
                + " create table rmt (id integer primary key, datos, usuario, empresa, fecha)", -1, out rows);
            var host = new ServiceHost(typeof(AppServer), new Uri(args[0]));
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            var endpoint = host.AddServiceEndpoint(typeof(IDataBridgeService), new NetTcpBinding(SecurityMode.None), "KBiMaefe");
            endpoint.Behaviors.Add(new RelatesToInspector());
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrays(operation));
            }
            host.Open();
            Console.WriteLine("Listening on " + endpoint.Address);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs sql with args as @p0, @p1 ... and puts up to count rows (all when count &lt; 0), each an object[],
        /// into rows. Returns the rows read for a result set, else the rows affected. A SQL error is a fault.
        /// </summary>
        static int Run(string sql, int count, out object[] rows, params object[] args)
        {
            try
            {
                lock (Db)
                {
                    using (var command = Db.CreateCommand())
                    {
                        command.CommandText = sql;
                        for (int i = 0; i < args.Length; i++)
                        {
                            command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                        }
                        using (var reader = command.ExecuteReader())
                        {
                            var list = new List<object>();
                            while ((count < 0 || list.Count < count) && reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                list.Add(Array.ConvertAll(row, value => value is DBNull ? null : value));
                            }
                            rows = list.ToArray();
                            return reader.FieldCount > 0 ? rows.Length : reader.RecordsAffected;
                        }
                    }
                }
            }
            catch (SqliteException ex)
            {
                throw new FaultException(ex.Message);
            }
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static object[] Columns(string provider)
        {
            object[] rows;
            if (Run("select name from pragma_table_info(@p0)", -1, out rows, provider) == 0)
            {
                throw new FaultException("no such table: " + provider);
            }
            return rows.Select(row => ((object[])row)[0]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0]))
                || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = null;
                pStError = "Usuario o contraseña no válidos";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            object[] rows;
            Run("insert into salidas values (@p0, @p1, @p2, @p3)", -1, out rows, pStCodProg, user, company, DateTime.Now);
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(program =>
            {
                object[] rows;
                Run("select ruta from programas where codigo = @p0", 1, out rows, program);
                return rows.Length > 0 ? ((object[])rows[0])[0] : null;
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            object[] rows;
            Run("insert into rmt (datos, usuario, empresa, fecha) values (@p0, @p1, @p2, @p3) returning id", -1, out rows,
                string.Join("|", pDataIN), user, company, DateTime.Now);
            return Convert.ToInt32(((object[])rows[0])[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                return Run(Convert.ToString(pDataIN[0]), -1, out pDataOUT);
            }
            catch (FaultException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return -1;
            }
        }

        public int EnviarCorreo(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = null;
            pStError = "";
            try
            {
                var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = Outbox };
                smtp.Send(new MailMessage("appserver@localhost", Convert.ToString(pDataIn[0]), Convert.ToString(pDataIn[1]), Convert.ToString(pDataIn[2])));
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                pStError = ex.Message;
                return 1;
            }
            pDataOut = new object[] { pDataIn[0] };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows;
            Run(string.IsNullOrEmpty(CommandText) ? "select * from " + Quote(ProviderName) : CommandText, Count, out rows);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var delta = (object[])Delta;
            var failed = new List<object>();
            object[] rows;
            if (delta.Length > 0)
            {
                int width = ((object[])delta[0]).Length;
                Run("create table if not exists " + Quote(ProviderName) + " ("
                    + string.Join(", ", Enumerable.Range(1, width).Select(i => "c" + i)) + ")", -1, out rows);
            }
            foreach (object[] row in delta)
            {
                try
                {
                    Run("insert into " + Quote(ProviderName) + " values ("
                        + string.Join(", ", Enumerable.Range(0, row.Length).Select(i => "@p" + i)) + ")", -1, out rows, row);
                }
                catch (FaultException)
                {
                    failed.Add(row);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public object AS_GetProviderNames()
        {
            object[] rows;
            Run("select name from sqlite_master where type = 'table' order by name", -1, out rows);
            return string.Join(",", rows.Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] rows;
            Run("select * from " + Quote(ProviderName) + " where " + Quote((string)Columns(ProviderName)[0]) + " = @p0", 1, out rows, Row);
            return rows.Length > 0 ? rows[0] : null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] rows;
            Run(CommandText, -1, out rows);
        }
    }

    /// <summary>Lets an object[] cross in every operation's object slots, as the contract's ServiceKnownType asks.</summary>
    class KnownArrays : DataContractSerializerOperationBehavior
    {
        public KnownArrays(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }
    }

    /// <summary>
    /// Sets each reply's RelatesTo to the request's MessageId where Mono leaves it out (its fault replies), and lets
    /// the endpoint take messages sent to any address.
    /// </summary>
    class RelatesToInspector : IEndpointBehavior, IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.Headers.RelatesTo == null && correlationState != null)
            {
                reply.Headers.RelatesTo = (System.Xml.UniqueId)correlationState;
            }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
            // Answers messages whatever address they name, such as a relay's (Mono ignores AddressFilterMode.Any).
            endpointDispatcher.AddressFilter = new MatchAllMessageFilter();
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
