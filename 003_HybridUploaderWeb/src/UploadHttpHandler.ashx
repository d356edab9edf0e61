<%@ WebHandler Language="C#" CodeBehind="UploadHttpHandler.ashx.cs" Class="HybridUploader.Web.UploadHttpHandler" %>
