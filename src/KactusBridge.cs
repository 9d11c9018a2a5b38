/*
 * Exposes a COM-creatable client that forwards each call to a WCF service channel of type
 * IKactusService. Along the way it converts COM variants such as DBNull and plain objects into the
 * object[] arrays the contract expects, and hands results back as objects. Set_Appserver must run
 * first to build the channel. ProgramLogin records its input so InicializaServer can rebuild the
 * channel from the saved endpoint and address and log in again. Several methods catch a
 * CommunicationException (and some a TimeoutException), call InicializaServer and then retry once.
 * Other failures are rethrown as COMException, except that ProgramLogin returns 0 on communication
 * and timeout failures.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KactusBridge.ServiceReference;

namespace KactusBridge
{
    /// <summary>
    /// COM clients bind to this interface through its fixed GUID, so changing the GUID or
    /// reordering the members changes the binary contract that existing callers compiled against.
    /// </summary>
    [ComVisible(true), Guid("E7FDD470-61E6-4776-B324-FA027FEF2A5F")]
    public interface IKactusClient
    {
            void Set_Appserver(string endpointName, string address);
            /// <summary>
            /// Returns the service's login code. Inside this class, InicializaServer treats a
            /// result of 1 as a failed login.
            /// </summary>
            int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

            int Generic(object pDataIN, out object pDataOUT);

            DateTime BuscarFechaServidor();

            void ActualizarSalidas(string pStCodProg);

            void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

            int GenerarRMT(object pDataIN);

            void AsignaEmpresa(object pDataIN);

            int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class's own members to both early-bound and late-bound COM callers, and
    /// the ProgId is the name those callers use to create it. The Midas.IAppServer members
    /// beginning with AS_ are forwarded to the service one to one.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual),ComVisible(true), Guid("7E0A000A-C2D6-4170-962F-5FB3D398623D"), ProgId("KNmRsfacBD.KNmRsfac")]
    public class KactusClient : IKactusClient, Midas.IAppServer, IDisposable
    {
            /// <summary>
            /// Channel proxy used by every call. It is null until Set_Appserver runs and is
            /// replaced on each reconnect.
            /// </summary>
            IKactusService com;
            /// <summary>
            /// Holds the factory behind com so it can be aborted when Set_Appserver builds a new
            /// one.
            /// </summary>
            ServiceWrapper<IKactusService> cf;

            /// <summary>
            /// Last input passed to ProgramLogin, kept so InicializaServer can replay the same
            /// login after a reconnect.
            /// </summary>
            object g_data_in;
            /// <summary>
            /// Receives the outputs of a replayed login. Of the two, only g_Txterror is read
            /// afterwards, as the text of the COMException InicializaServer throws when that login
            /// returns 1.
            /// </summary>
            object g_data_out;
            string g_Txterror;

            /// <summary>
            /// Saved by Set_Appserver so a reconnect rebuilds the channel with the same endpoint
            /// name and address.
            /// </summary>
            string g_endpointName;
            string g_address;
           
            /// <summary>
            /// User-facing text about an exceeded inactivity time. It is appended to the exception
            /// type name when a call gives up on a timeout or a communication failure instead of
            /// retrying.
            /// </summary>
            string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// A null result is returned as DBNull.Value, so the COM caller receives a variant Null
        /// rather than an empty reference. ErrorCount and OwnerData are filled in by the service
        /// call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException fa)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one, or service faults would trigger a reconnect. The fault's
                // own message is passed through without the type name.
                throw new COMException(fa.Message);
            }

            catch (CommunicationException)
            {
                // Rebuilds the channel and replays the login, then retries exactly once. An
                // exception from the retry is not caught by this try and reaches the caller
                // unconverted.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }

            }
            catch (TimeoutException)
            {
                // A timeout gets the same single reconnect and retry as a communication failure in
                // this method.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                // Type name and message are joined without a separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
           
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull is turned into an empty string here so the branch below wraps it, giving the
            // service a one-element array holding "".
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] pDataIn;
            // An object[] is sent as is, and any other value is wrapped in a one-element array.
            // For example, Params = 5 is sent as { 5 }.
            if ((Params is object[]) & (!(Params is System.DBNull)))
            {
                pDataIn = (object[])Params;
            }
            else
            {
                pDataIn = new object[1];
                pDataIn[0] = Params;
            }

            object result;
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIn, ref OwnerData);
                // Params is reset to "" after the call, so the caller's ref variable does not
                // receive the array the service may have changed.
                Params = "";
                return result;
            }
            catch (FaultException fa)
            {
               throw new COMException (fa.Message);               
            }
            catch (CommunicationException)
            {
                 // The retry sends the same CommandText, pDataIn and OwnerData as the failed
                 // attempt.
                 InicializaServer();

                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIn, ref OwnerData);
                Params = "";
                return result;
            }

            catch (TimeoutException)
            {
               InicializaServer();

                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIn, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
               throw new COMException(e.GetType().FullName + e.Message);
            }
           

        }

 
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pData;
            if (!(Data is System.DBNull))
            {
                // This cast runs before the try, so a Data value that is neither DBNull nor
                // object[] throws InvalidCastException straight to the caller instead of a
                // COMException.
                pData = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding "".
                pData = new object[1];
                pData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pData);
            }

            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }

            catch (CommunicationException)
            {

                // Only a communication failure leads to a reconnect and one retry. A timeout is
                // reported at once.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, pData);

            }

            catch (TimeoutException te)
            {
                // Builds the type name followed directly by Message, with no separator, for
                // example "System.TimeoutException" then the inactivity text.
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Follows the same pattern as AS_DataRequest: a fault passes its message through, a
        /// communication failure reconnects and retries once, and a timeout is reported with
        /// Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }

            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }

            catch (CommunicationException)
            {

                InicializaServer();

                return com.AS_GetProviderNames();

            }

            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message );
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// OwnerData travels both ways. On the retry it is sent again with whatever value it holds
        /// at that point.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }

            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Row is passed to the service unconverted, unlike the DBNull handling in AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }

            catch (CommunicationException)
            {

                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }

            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No reconnect happens here. A communication failure becomes a COMException carrying only
        /// its message, without the type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }

            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }

            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }

            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)

            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }


        /// <summary>
        /// Stores p_data_in before the cast, so the value is kept for InicializaServer even if the
        /// cast then fails.
        /// </summary>
        public  int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                // The cast sits inside the try, so a non-array input ends in the generic catch as
                // a COMException carrying only the message.
                object[] pDataIn = (object[])p_data_in;
                object[] pDataOut;

                int result = com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return result;

            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }

            catch (CommunicationException ce)
            {
               
                // On a communication or timeout failure the caller gets 0, a boxed 0 in p_data_out
                // and the error text in p_txtError, with no exception. Because InicializaServer
                // only throws on 1, a replayed login that fails this way lets the caller's retry
                // go ahead.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;

            }

            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e)
            {
               // Unlike the other methods, only the message is passed on here, not the type name.
               throw new COMException(e.Message);
            }
         }

            
            /// <summary>
            /// DBNull input becomes { "" }. Any other value must be an object[], and that cast runs
            /// outside the try. No failure in this method triggers a reconnect.
            /// </summary>
            public int Generic(object pDataIN, out object pDataOUT)
            {
              
               object[] pDataIn;
               if (pDataIN is System.DBNull)
               {
                     pDataIn = new object[1];
                     pDataIn[0] = "";
               }
               else
               {
                     pDataIn = (object[])pDataIN;
               }

                try
               {

                    object[] pDataOut;
                    int result = com.Generic(pDataIn, out pDataOut);
                    pDataOUT = pDataOut;
                    return result;
               }

                catch (FaultException fa)
                {
                    throw new COMException(fa.Message);
                }

                catch (CommunicationException ce)
                {
                     // A communication failure is reported with the inactivity text rather than
                     // its own message.
                     throw new COMException(ce.GetType().FullName + Message);
                    
                }

                catch (TimeoutException te)
                {
                     throw new COMException(te.GetType().FullName + Message);
                
                }
                catch (Exception e)
                {
                     throw new COMException(e.GetType().FullName + e.Message);
                }

            }

            /// <summary>
            /// From here on, type name and text are separated by two spaces, for example
            /// "System.TimeoutException  " followed by Message.
            /// </summary>
            public DateTime BuscarFechaServidor()
            {
               try
               {
                            return com.BuscarFechaServidor();
               }
             
               catch (FaultException fa)
               {
                    throw new COMException(fa.Message);
               }

              catch (CommunicationException ce)
              {
                throw new COMException(ce.GetType().FullName + "  " + Message);
              }

             catch (TimeoutException te)
             {
                throw new COMException(te.GetType().FullName + "  " + Message);
             }
             catch (Exception e)
             {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
             }
            
            }
            /// <summary>
            /// Has no retry. Every failure, communication and timeout included, surfaces as a
            /// COMException.
            /// </summary>
            public void ActualizarSalidas(string pStCodProg)
            {
                try
                {
                         com.ActualizarSalidas( pStCodProg);
                }

                catch (FaultException fa)
                {
                    throw new COMException(fa.Message);
                }

                catch (CommunicationException ce)
                {
                    throw new COMException(ce.GetType().FullName + "  " + Message);
                }

                catch (TimeoutException te)
                {
                    throw new COMException(te.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new COMException(e.GetType().FullName + "  " + e.Message);
                }
            
            }

            /// <summary>
            /// The cast sits inside the try, so a non-array pArrPrograma becomes a COMException
            /// that starts with "System.InvalidCastException  ".
            /// </summary>
            public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
            {
                try
                {
                     object[] pArrProgramaC = (object[])pArrPrograma;
                     object[] pDataOUTC ;
            
                            com.BuscarPathProgramaArreglo( pArrProgramaC,  pStParams,  pStTipUsua ,  pStCodUsua,out pDataOUTC);
                            pDataOUT = pDataOUTC;
                }
              
                catch (FaultException fa)
                {
                    throw new COMException(fa.Message);
                }

                catch (CommunicationException ce)
                {
                    throw new COMException(ce.GetType().FullName + "  " + Message);
                }

                catch (TimeoutException te)
                {
                    throw new COMException(te.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// Returns the service's integer result unchanged. The input must be an object[], as in
            /// AsignaEmpresa.
            /// </summary>
            public int GenerarRMT(object pDataIN)
            {
                try
                {
                       object[] pDataInC = (object[])pDataIN;
                       return com.GenerarRMT(pDataInC);
                }
                catch (FaultException fa)
                {
                    throw new COMException(fa.Message);
                }

                catch (CommunicationException ce)
                {
                     throw new COMException(ce.GetType().FullName + "  " + Message);
                }

                catch (TimeoutException te)
                {
                    throw new COMException(te.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new COMException(e.GetType().FullName + "  " + e.Message);
                }

            }


            /// <summary>
            /// The cast is inside the try, and the method has no retry.
            /// </summary>
            public void AsignaEmpresa(object pDataIN)
            {
                try
                {
                        object[] pDataInC = (object[])pDataIN;
                        com.AsignaEmpresa(pDataInC);
                }
             
                catch (FaultException fa)
                {
                    throw new COMException(fa.Message);
                }

                catch (CommunicationException ce)
                {
                    throw new COMException(ce.GetType().FullName + "  " + Message);
                }

                catch (TimeoutException te)
                {
                    throw new COMException(te.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new COMException(e.GetType().FullName + "  " + e.Message);
                }
            }


            /// <summary>
            /// Retries once, after a reconnect, on both communication failures and timeouts. Each
            /// retry re-casts pDataIN and assigns pDataOUT and pStError again from the new call.
            /// </summary>
            public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
            {
                object[] pDataInC;
                int result;
                object[] pDataOUTC;

                try
                {

                    pDataInC = (object[])pDataIN;
                    result = com.EjecutarSQL(pDataInC, out pDataOUTC, out pStError);
                    pDataOUT = pDataOUTC;
                    return result;
                }


                catch (FaultException fa)
                {
                    throw new COMException(fa.Message);
                }

                catch (CommunicationException)
                {
                    // A COMException from a failed replayed login, or any exception from the
                    // retried call, leaves this method without being converted here.
                    InicializaServer();

                    pDataInC = (object[])pDataIN;
                    result = com.EjecutarSQL(pDataInC, out pDataOUTC, out pStError);
                    pDataOUT = pDataOUTC;
                    return result;

                }

                catch (TimeoutException)
                {
                    InicializaServer();

                    pDataInC = (object[])pDataIN;
                    result = com.EjecutarSQL(pDataInC, out pDataOUTC, out pStError);
                    pDataOUT = pDataOUTC;
                    return result;
                }
                catch (Exception e)
                {
                    throw new COMException(e.GetType().FullName + "  " + e.Message);
                }
            }
     






            /// <summary>
            /// The two values are kept so InicializaServer can build the same channel again. This
            /// method must run before any other call, because every call uses the channel created
            /// here. The channel it replaces is aborted with its factory, so a reconnect or a second
            /// call releases the previous connection.
            /// </summary>
            public void Set_Appserver(string endpointName, string address)
            {
                g_endpointName = endpointName;
                g_address = address;
                // cf is null on the first call, so there is nothing to abort then.
                if (cf != null)
                {
                    cf.Factory.Abort();
                }
                cf = new ServiceWrapper<IKactusService>(endpointName, address);
                com = cf.Channel;
            }

            /// <summary>
            /// Reconnects with the saved endpoint and address, then replays the saved login. Only a
            /// login result of 1 raises a COMException, carrying the error text the login returned.
            /// </summary>
            private void InicializaServer()
            {
                Set_Appserver(g_endpointName, g_address);
                if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                {
                    throw new COMException(g_Txterror);
                }
            }


            public void Dispose()
            {

                if (com != null)
                {
                    // WCF channel proxies implement IClientChannel. Close on a faulted channel
                    // throws, so a faulted channel is aborted instead.
                    if (((IClientChannel)com).State == CommunicationState.Faulted)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    else
                    {
                        ((IClientChannel)com).Close();
                    }
                }

            }

      }

}
