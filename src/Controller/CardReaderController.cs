/*
 * Serves card-reader find and read requests. Both read the type and info headers, with type
 * defaulting to PCSC and info to an empty string. Only the PCSC type is handled, and any other
 * type gets ArgmentsError. Find lists readers for a protocol, ISO14443A by default, and wraps each
 * path in a deviceInfo that a client can send back as the info header when reading. Read uses the
 * reader named in info, or the first reader found. It reads the card UID while holding that reader
 * path's lock from _sync.
 */
using G.DeskCommon;
using G.DeskCommon.CardReader;
using G.DeskCommon.CardReader.Protocol;
using G.DeskCommon.Model;
using G.HttpServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace G.HttpServer.Controller
{
    public class CardReaderController : ApiController
    {
        public static CardReaderController Current = new CardReaderController();
        /// <summary>
        /// Holds one lock object per reader path. Reads on the same reader run one at a time, while
        /// reads on different readers can run in parallel. Entries are never removed.
        /// </summary>
        private static ConcurrentDictionary<string, object> _sync = new ConcurrentDictionary<string, object>();

        private void InsertNewLockObject(string key)
        {
            // The check and the add are separate steps, but TryAdd never replaces an existing
            // entry. Two racing callers therefore still end up sharing one stored lock object.
            if (!_sync.ContainsKey(key))
            {
                _sync.TryAdd(key, new object());
            }
        }

        public void PostFind(HttpListenerContext ctx)
        {
            string deviceType = string.Empty;
            string info = string.Empty;
            AnalyseFindHeader(ctx, ref deviceType, ref info);
            CardReaderFindInfoModel findModel = null;
            // Both an absent info header and an info header without a protocol lead to ISO14443A.
            if (string.IsNullOrEmpty(info))
            {
                findModel = new CardReaderFindInfoModel();
                findModel.protocol = CardProtocolType.ISO14443A;
            }
            else
            {
                // The info header must be JSON. Malformed JSON throws here, and the server's catch
                // answers it with 500.
                findModel = JsonConvert.DeserializeObject<CardReaderFindInfoModel>(info);
                if (string.IsNullOrEmpty(findModel.protocol))
                {
                    findModel.protocol = CardProtocolType.ISO14443A;
                }
            }
            if (deviceType == CardReaderType.PCSC)
            {
                List<string> originCCIDPaths = new List<string>();
                PCSCCardReaderOperation.FindDevices(ref originCCIDPaths,findModel.protocol);
                var ccidPaths = new List<PCSCCardReaderFindDataModel>();
                for (int i = 0; i < originCCIDPaths.Count; i++)
                {

                    // Only the reader path is known, so it fills name, productName and
                    // manufacturer alike.
                    ccidPaths.Add(new PCSCCardReaderFindDataModel
                    {
                        name = originCCIDPaths[i],
                        productName = originCCIDPaths[i],
                        manufacturer = originCCIDPaths[i],
                        deviceInfo = new PCSCCardReaderConncectModel { path = originCCIDPaths[i],protocol = findModel.protocol }
                    });
                }

                PCSCCardReaderFindModel resultModel = new PCSCCardReaderFindModel { retCode = ApiStatusCode.Success, data = ccidPaths.ToArray() };

                byte[] jsonResponse = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(resultModel));
                ResponseReturn(ctx, jsonResponse);
            }
            else
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
            }

        }

        public void PostRead(HttpListenerContext ctx)
        {
            string deviceType = string.Empty;
            string info = string.Empty;
            // This default stays in place unless the info header supplies a protocol.
            string protocol = CardProtocolType.ISO14443A;
            AnalyseReadHeader(ctx, ref deviceType, ref info);
            // With no info header, info is "". Json.NET returns null for an empty string, so the
            // protocol stays ISO14443A and the devInfo below is null.
            AnalyserCardProtocol(ref protocol, info);
 
            CardReaderReadModel commRetCodeModel = new CardReaderReadModel { retCode = ApiStatusCode.Success };
            if (deviceType == CardReaderType.PCSC)
            {
                // The same info header is parsed again, this time for the reader path.
                ICardReaderConnectModel devInfo = JsonConvert.DeserializeObject<PCSCCardReaderConncectModel>(info);

                // If no device was given, the handler searches and takes the first reader. If none
                // is found, it answers ConnectFaild without reading.
                if (devInfo == null)
                {
                    List<string> originPaths = new List<string>();
                    PCSCCardReaderOperation.FindDevices(ref originPaths,protocol);
                    if (originPaths.Count == 0)
                    {
                        ResponseReturnError(ctx, CardReaderStatusCode.ConnectFaild);
                        return;
                    }
                    devInfo = new PCSCCardReaderConncectModel { path =originPaths[0], protocol= protocol };
                }
                // The reader path serves as both the lock key and the device to read.
                ExecuteRead(ctx, deviceType, ((PCSCCardReaderConncectModel)devInfo).path, protocol, devInfo, commRetCodeModel);

               
            }
            else
            {
                ResponseReturnError(ctx, ApiStatusCode.ArgmentsError);
            }

        }

        private void AnalyseFindHeader(HttpListenerContext ctx,ref string type,ref string  info)
        {
            // A missing type header means PCSC, and a missing info header means an empty string.
            type = ctx.Request.Headers["type"] == null ? CardReaderType.PCSC : ctx.Request.Headers["type"].ToString();
            info = ctx.Request.Headers["info"] == null ? "" : ctx.Request.Headers["info"].ToString();
        }

        private void AnalyseReadHeader(HttpListenerContext ctx, ref string type, ref string info)
        {
            AnalyseFindHeader(ctx, ref type,ref info);
        }

        /// <summary>
        /// 解析卡协议	
        /// </summary>
        public void AnalyserCardProtocol(ref string protocol,string info)
        {
            // Only the protocol is taken from info. A null result or an empty protocol leaves the
            // caller's value untouched.
            CardReaderConnectModel queryHeader = JsonConvert.DeserializeObject< CardReaderConnectModel>(info);
            if (queryHeader != null && !string.IsNullOrEmpty(queryHeader.protocol))
            {
                protocol = queryHeader.protocol;
            }
           
        }

        /// <summary>
        /// Sends one reply. A non-PCSC type or a failed read gets an error body with only a
        /// retCode. Otherwise the body has retCode and data.uid: Success with the read UID,
        /// ReadOrWriteFaild when the lock wait times out, or 500 when an exception is caught.
        /// </summary>
        private void ExecuteRead(HttpListenerContext ctx, string deviceType, string lockName, string protocal, ICardReaderConnectModel devInfo, CardReaderReadModel retcode)
        {
            int readRetCode;
            string uid=string.Empty;
            try
            {
                InsertNewLockObject(lockName);
                if (Monitor.TryEnter(_sync[lockName], CommonClass.CardReaderTimeOut))
                {
                    try
                    {
                        if (deviceType == CardReaderType.PCSC)
                        {
                            readRetCode = PCSCCardReaderOperation.Read(((PCSCCardReaderConncectModel)devInfo).path, protocal,ref uid);
                        }
                           
                        else
                        {
                            ResponseReturnError(ctx,ApiStatusCode.ArgmentsError);
                            return;
                        }
                        // An error reply returns from here, and the finally block still releases
                        // the lock before the method exits.
                        if (readRetCode != CardReaderStatusCode.Success)
                        {
                            ResponseReturnError(ctx, readRetCode);
                            return;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(_sync[lockName]);
                    }
                }
                else
                {
                    // After a timeout no read happens, so the reply carries this code and an empty
                    // uid.
                    retcode.retCode = CardReaderStatusCode.ReadOrWriteFaild;
                }
            }
            catch (Exception e)
            {
                Logger.Current.Error(e.Source + e.Message + e.InnerException + e.StackTrace);
                // The exception is logged and answered as 500 with the data block still attached.
                retcode.retCode = 500;
            }
            // On success, retCode keeps the Success value the caller set.
            retcode.data = new CardReaderReadDataModel { uid = uid };
            byte[] jsonResponse = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(retcode));
            ResponseReturn(ctx, jsonResponse);
        }
    }
}
