/*
 * Resolves a device's IP from its MAC using the local network scan and reports it as a
 * ServerStatusCommand. FindIP seeds a fallback IP and number from an earlier status. Find then
 * either answers from a cached scan result or registers this instance in
 * LocalScanManager.macFinders under the MAC and starts a scan. OnFound and OnEnd build the reply,
 * pass it to the callback and store the IP in TorleLixsDB.
 */
using Api;

using Cysharp.Threading.Tasks;
using MelraRa;
using MelraRa.Utils;
using System;
using TeacherPro.DB;
using ESLocalScanner = MelraRa.ESLocalScanner;
using WebSocketHelper = MelraRa.WebSocketHelper;

namespace Api
{
    public class MacFinder
    {
        private string mac;
        private Action<WebSocketHelper.ServerStatusCommand> callback;
        /// <summary>
        /// Fallback that OnEnd reports when the scan misses the MAC; only FindIP sets it.
        /// </summary>
        private string firstScanIp;
        private string Number;
        
        public void FindIP(string mac, Action<WebSocketHelper.ServerStatusCommand> callback, WebSocketHelper.ServerStatusCommand serverStatus)
        {
            if (!string.IsNullOrEmpty(serverStatus?.lIP))
            {
                firstScanIp = serverStatus?.lIP;
            }
            Number = serverStatus?.number;
            Find(mac, callback, firstScanIp);            
        }

        /// <summary>
        /// The firstScanIp parameter shadows the field and is only handed to the scan.
        /// </summary>
        public void Find(string mac, Action<WebSocketHelper.ServerStatusCommand> callback, string firstScanIp = "")
        {
            
            this.mac = mac;
            this.callback = callback;            
            var scanRes = ESLocalScanner.LocalScanManager.GetResultByMac(mac);
            if (scanRes != null)
            {
                scanRes.websocket = null;
                // OnFound is not awaited; it runs synchronously up to its first await, so the
                // callback fires before Find returns.
                OnFound(scanRes);
                return;
            }
            DeInit();
            ESLocalScanner.LocalScanManager.macFinders[mac] = this;
            
            ESLocalScanner.LocalScanManager.Scan(-1, firstScanIp);
        }

        public async UniTask OnFound(ScanResult result)
        {
            // Results for other MACs are ignored, leaving this instance registered.
            if (result.MAC != mac) return;
            DeInit();
            var webRes = new WebSocketHelper.ServerStatusCommand() { mac = mac, lIP = result.Ip, number = Number, localScan = result };
            callback?.Invoke(webRes);
            await TorleLixsDB.UpdateIp(mac, webRes);
        }

        public async UniTask OnEnd()
        {
            var scans = ESLocalScanner.LocalScanManager.GetAllResults();
            var res = scans.Find(x => x.MAC == mac);
            if (res == null)
            {
                if (string.IsNullOrEmpty(firstScanIp))
                    callback?.Invoke(null);
                else
                    callback?.Invoke(new WebSocketHelper.ServerStatusCommand { lIP = firstScanIp, number = Number});
            }
            else
            {
                var webRes = new WebSocketHelper.ServerStatusCommand() { lIP = res.Ip, number=Number, localScan=res };
                await TorleLixsDB.UpdateIp(mac, webRes);
                callback?.Invoke(webRes);
            }
        }

        private void DeInit()
        {
            ESLocalScanner.LocalScanManager.macFinders.Remove(mac);
        }
    }
}
