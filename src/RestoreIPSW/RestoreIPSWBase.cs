/*
 * Static wrappers over AppleMobileDeviceAPI for devices in recovery, DFU and restore states. They
 * read a device's ECID, product type and state, copy a handle into another mode's device object,
 * return the per-mode type IDs, start a recovery mode restore and put a device into recovery. The
 * ECID, product code, state and enter-recovery wrappers check for IntPtr.Zero first, log the lost
 * connection and return 0 or an empty string instead of calling native code. The restore wrapper
 * keeps its callback delegate in a static field for the duration of native use.
 */
using System;
using System.Collections.Generic;
using DeviceConnector;
using System.Runtime.InteropServices;
using ToolsBag;
using ToolsBag.SysLog;

namespace DeviceConnector.RestoreIPSW
{
   /// <summary>
   /// All members are static, and the only state is the restore callback delegate.
   /// </summary>
   public static class RestoreIPSWBase
    {

        #region  获取已连接的iOS设备信息(适用于获取恢复模式和DFU模式设备信息)

        /// <summary>
        /// 获取已连接的iOS设备的ECID
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        public static long GetRestorableDeviceGetECID(IntPtr deviceHandle)
        {
            if (deviceHandle == IntPtr.Zero)
            {
                LogMessager.WriteInfo("Recovery device handle is null, device connection lost.");
                return 0;
            }
            return AppleMobileDeviceAPI.AMRestorableDeviceGetECID(deviceHandle);
        }

        /// <summary>
        /// 获取已连接的iOS设备型号
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        public static string GetRecoveryModeDeviceGetProductCode(IntPtr deviceHandle)
        {
            if (deviceHandle== IntPtr.Zero)
            {
                LogMessager.WriteInfo("Recovery device handle is null, device connection lost.");
                return "";
            }
            // The product type comes back as a number and is returned as lowercase hex with no
            // prefix, so 4660 becomes "1234". A value of zero also gives an empty string, which
            // makes an unknown product look the same as a lost handle.
            long rValue= AppleMobileDeviceAPI.AMRestorableDeviceGetProductType(deviceHandle);
            if (rValue!=0)
            {
               //convert long intValue to string hexValue
                return Convert.ToString(rValue, 16);
            }
            return "";
        }

        /// <summary>
        /// 获取已连接的iOS设备状态信息
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        public static int GetRestorableDeviceGetState(IntPtr deviceHandle)
        {
            // A zero handle returns 0, the same value that a native state of zero would give.
            if (deviceHandle == IntPtr.Zero)
            {
                LogMessager.WriteInfo("Recovery device handle is null, device connection lost.");
                return 0;
            }
            return AppleMobileDeviceAPI.AMRestorableDeviceGetState(deviceHandle);
        }

        #endregion

        #region 转换设备

        /// <summary>
        /// 复制转换成DFU模式iOS设备
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static int GetRestorableDeviceCopyDFUModeDevice(IntPtr device)
        {
            // These copy wrappers pass the handle straight to native code without the IntPtr.Zero
            // check used above.
            return AppleMobileDeviceAPI.AMRestorableDeviceCopyDFUModeDevice(device);
        }

        /// <summary>
        /// 复制转换成恢复模式iOS设备
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static IntPtr GetRestorableDeviceCopyRecoveryModeDevice(IntPtr device)
        {
            return AppleMobileDeviceAPI.AMRestorableDeviceCopyRecoveryModeDevice(device);
        }

        /// <summary>
        /// 复制转换成还原模式iOS设备
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static int GetRestorableDeviceCopyRestoreModeDevice(IntPtr device)
        {
            return AppleMobileDeviceAPI.AMRestorableDeviceCopyRestoreModeDevice(device);
        }

        #endregion

        #region 获取CF类型ID号
        /// <summary>
        /// 获取DFU模式设备的类型ID，表示是DFU模式
        /// </summary>
        /// <returns></returns>
        public static int GetDFUModeDeviceGetTypeID()
        {
            return AppleMobileDeviceAPI.AMDFUModeDeviceGetTypeID();
        }

        /// <summary>
        /// 获取恢复模式设备的类型ID，表示是恢复模式
        /// </summary>
        /// <returns></returns>
        public static int GetRecoveryModeDeviceGetTypeID()
        {
            return AppleMobileDeviceAPI.AMRecoveryModeDeviceGetTypeID();
        }

        /// <summary>
        /// 获取还原模式设备的类型ID，表示是开启中模式
        /// </summary>
        /// <returns></returns>
        public static int GetRestoreModeDeviceGetTypeID()
        {
            return AppleMobileDeviceAPI.AMRestoreModeDeviceGetTypeID();
        }
        #endregion

        #region 恢复设备

        /// <summary>
        /// 设备进入恢复模式后，调用API来恢复设备
        /// 可以为NULL
        /// </summary>
        /// <param name="recoveryDevice"></param>
        /// <param name="bootOptions"></param>
        /// <returns></returns>
        public unsafe static long AMRestorePerformRecoveryModeRestore(IntPtr recoveryDevice, void* bootOptions)
        {
            // Each call builds a new delegate and overwrites the static field, so only the most
            // recent one stays referenced from managed code.
            _restorePerformRestoreDelegate = new RestorePerformRestoreCallBack(RestorePerformRestoreCallBackHandler);
            // No user info pointer is supplied and no boot options are checked here, so the
            // bootOptions pointer goes through as given and may be null.
            return AppleMobileDeviceAPI.AMRestorePerformRecoveryModeRestore(recoveryDevice, bootOptions, _restorePerformRestoreDelegate, null);
        }

        /// <summary>
        /// 恢复设备时会产生的各种状态的通知
        /// 这些状态包括设备是否找到产品固件、联网、正在恢复、进度等
        /// </summary>
        /// <param name="device"></param>
        /// <param name="operation"></param>
        /// <param name="progress"></param>
        /// <param name="user_info"></param>
        private static void RestorePerformRestoreCallBackHandler(IntPtr device, int operation, int progress, IntPtr user_info)
        {
            
        }

        
        #endregion

        #region 进入恢复模式

        public static int DeviceEnterRecovery(IntPtr deviceHandle)
        {
            if (deviceHandle == IntPtr.Zero)
            {
                LogMessager.WriteInfo("Recovery device handle is null, device connection lost.");
                return 0;
            }
            return AppleMobileDeviceAPI.AMDeviceEnterRecovery(deviceHandle);
        }

        #endregion


        #region 数据转换

        /// <summary>
        /// 转换CF Dictionary 到 C#的Dictonary 对象中
        /// </summary>
        /// <param name="lpdict"></param>
        /// <returns></returns>
        private static object ConvertCFDictonary(IntPtr lpdict)
        {
            //将XML格式数据写到CFData类型变量lpData中
            IntPtr lpData = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, lpdict);
            // Both values stay at zero when XML creation fails, which leaves an empty buffer and a
            // null result.
            int lenData = 0;
            IntPtr ptr = IntPtr.Zero;
            if (lpData != IntPtr.Zero)
            {
                //获取XML格式数据的长度
                lenData = AppleMobileDeviceAPI.CFDataGetLength(lpData);
                //获取XML格式数据首地址
                ptr = AppleMobileDeviceAPI.CFDataGetBytePtr(lpData);
            }
            byte[] btData = new byte[lenData];

            if (ptr != IntPtr.Zero)
            {
                byte bData = 0;
                for (int xlen = 0; xlen < lenData; xlen++)
                {
                    bData = System.Runtime.InteropServices.Marshal.ReadByte(ptr, xlen);
                    // Zero bytes are replaced with 0x20, a space, so embedded NULs cannot cut
                    // short or break the plist text, and every other byte is copied unchanged.
                    btData[xlen] = bData > 0 ? bData : (byte)32;
                }
            }

            // An empty buffer, from a failed conversion or zero-length data, returns null without
            // calling the parser.
            if (btData != null && btData.Length > 0)
            {
                object obj = null;
                // Parser exceptions are swallowed, so malformed data also produces null.
                try
                {
                    obj = PListReadWrite.readPlist(btData);
                }
                catch
                {
                    obj = null;
                }
                return obj;
            }

            return null;       
            
        }

        #endregion

        #region Delegate

        /// <summary>
        /// RestorePerformRestore回调方法，会产生各种恢复的状态通知
        /// </summary>
        private static RestorePerformRestoreCallBack _restorePerformRestoreDelegate;       //委托

        #endregion

    }



}
