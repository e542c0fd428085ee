#pragma warning disable 1591

namespace Brarenix.Musketeer.Server.ServiceReference1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.ILprData", CallbackContract=typeof(ILprDataCallback))]
    public interface ILprData {
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILprData/RegisterClient")]
        void RegisterClient(string name);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILprData/UnRegisterClient")]
        void UnRegisterClient(string name);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILprData/SendLPRData")]
        void SendLPRData(string[] args);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILprData/KeepSessionAlive")]
        void KeepSessionAlive();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILprData/SendImageData")]
        void SendImageData(byte[] imageData);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILprData/SendPlateCodeFormat")]
        void SendPlateCodeFormat(string formatCode);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ILprDataCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILprData/OnCallBack")]
        void OnCallBack(string[] args);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILprData/OnImageCallBack")]
        void OnImageCallBack(byte[] args);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ILprData/OnPlateFormatCallBack")]
        void OnPlateFormatCallBack(string formatCode);
    }
}

#pragma warning restore 1591
