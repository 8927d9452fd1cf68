/*
 * Base exception that carries a message identifier and format parameters instead of display text,
 * and subclasses pass a fixed identifier. The first constructor leaves Exception.Message at its
 * default. The second sets Message to a fixed name and keeps the inner exception.
 */
using System;

namespace DeviceConnector.Exceptions
{
	public class BaseIDeviceConnectorException : Exception
	{
		string _messageId;

        /// <summary>
        /// 提示消息的Id
        /// </summary>
        public string MessageId
        {
            get { return _messageId; }
            set { _messageId = value; }
        }

		/// <summary>
		/// This is filled from the params array, so it is an empty array when the caller passes no
		/// parameters.
		/// </summary>
		string[] _msgParas;
        /// <summary>
        /// 显示消息中的参数
        /// </summary>
        public string[] MsgParas
        {
            get { return _msgParas; }
            set { _msgParas = value; }
        }

		string _category;

		/// <summary>
		/// 基本异常信息
		/// </summary>
		public BaseIDeviceConnectorException(string messageId, params string[] msgParas)
		{
			_category = "DeviceConnector Exception";
			_messageId = messageId;
			_msgParas = msgParas;
		}

		/// <summary>
		/// 基本异常拓展信息
		/// </summary>
		public BaseIDeviceConnectorException(Exception innerException, string messageId, params string[] msgParas)
			: base("BaseDeviceConnectorException", innerException)
		{
			_category = "DeviceConnector Exception";
			_messageId = messageId;
			_msgParas = msgParas;
		}        
	}
}
