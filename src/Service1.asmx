<%@ WebService Language="C#" CodeBehind="Service1.asmx.cs" Class="EVisaService.Service1" %>
