/*
 * WCF contract for keeping SessionInfo instances: register one (with a Boolean result), remove
 * one, list all, or look one up by process id. It also has an icon conversion call that takes a
 * target size and the original size.
 */
using ELVAZO.NetworkClient.Model;
using System;
using System.ServiceModel;

namespace ELVAZO.NetworkClient {
	[ServiceContract]
	public interface IManager {
		[OperationContract]
		void Ping();

		[OperationContract]
		bool RegisterInstance(SessionInfo sessionInfo);

		[OperationContract]
		void RemoveInstance(SessionInfo sessionInfo);

		[OperationContract]
		SessionInfo[] GetAllInstances();

		[OperationContract]
		SessionInfo GetInstanceByPid(Int32 pid);

		[OperationContract]
		void ConvertIcon(String originalPath, String newPath, DateTime? timestamp, Int32 width, Int32 height, Int32 originalWidth, Int32 originalHeight);
	}
}
