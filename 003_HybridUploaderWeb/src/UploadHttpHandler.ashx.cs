using System;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Web.Configuration;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using ValdaNor.Utils.Database;

namespace HybridUploader.Web
{
    /// <summary>
    /// Receives a file in one or more chunks. The first request has no GUID, so it creates a temp
    /// file named by a new GUID and writes that GUID back. Later requests append to that file. The
    /// last chunk renames it to its final name and records it in the database.
    /// </summary>
    public class UploadHttpHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            #region Variáveis de Controle

            string uploadCategory = context.Request.QueryString["UploadCategory"];
            string uploadCategoryID = context.Request.QueryString["UploadCategoryID"];

            //É uma extensão diferente para os arquivos PNG's enviados pelo Silverlight, para que assim os mesmos não sejam interpretados erroneamente.
            //Obs: Caso o arquivo tenha uma extensão da lista de extensões, ele então será convertido para a extensão enviada nesse parâmetro.
            string uploadFileExtension = context.Request.QueryString["UploadFileExtension"];

            string uploadFileName = context.Request.QueryString["UploadFileName"];
            string uploadFileDescription = context.Request.QueryString["UploadFileDescription"];

            string uploadFileGUID = context.Request.QueryString["UploadFileGUID"];

            string uploadFileDocType = context.Request.QueryString["UploadFileDocType"];
            string uploadFileDocTName = context.Request.QueryString["UploadFileDocTName"];

            // Any non-empty value counts as the last chunk, including "false" or "0".
            bool uploadIsLastChunk = (!string.IsNullOrEmpty(context.Request.QueryString["UploadIsLastChunk"]) ? true : false);

            //É igual pois no caso dos "hooks" de upload o server tenta gravar no caminho "default", caso exista, caso não exista então muda para a pasta que é gravacado o documento de fato. 
            string documentTypeDirectory = uploadFileDocTName;

            string tempFilePath = string.Empty;
            string finalPath = string.Empty;

            string content_type = string.Empty;

            #endregion

            //A solução para a proteção do cancelamento do upload foi criar um GUID dentro do HendlerHttp para manter singela essa comunicação. E mais adiante caso a internet volte, seja possível unir os "pedacinhos" do arquivo e mandar o nome do GUID para o Silverlight relacionar o arquivo que está sendo enviado.
            if (string.IsNullOrEmpty(uploadFileGUID))
            {
                // An empty file name yields only the folder path, which must exist before the temp
                // file can be created in it.
                finalPath = GetFileUploadPath(uploadCategory, uploadCategoryID, documentTypeDirectory, string.Empty);

                if (!Directory.Exists(finalPath))
                {
                    Directory.CreateDirectory(finalPath);
                }

                uploadFileGUID = Guid.NewGuid().ToString();

                tempFilePath = GetFileUploadPath(uploadCategory, uploadCategoryID, documentTypeDirectory, uploadFileGUID);

                using (FileStream serverStreamCreate = File.Create(tempFilePath))
                {
                    SaveStream(context.Request.InputStream, serverStreamCreate);
                    serverStreamCreate.Close();
                }

                // The client must send this GUID back as UploadFileGUID on every later chunk of
                // the same file.
                context.Response.Write(uploadFileGUID);

                //Um arquivo de um só pedaço é tratado abaixo ainda nesta resposta, que então só sai ao final, para que uma falha chegue ao Silverlight como erro.
                if (!uploadIsLastChunk)
                {
                    context.Response.Flush();
                }
            }
            else
            {
                Guid chunkGUID;
                // The GUID is used as a file name, so only GUID-shaped values are accepted before
                // any file is opened for appending.
                if (!Guid.TryParse(uploadFileGUID, out chunkGUID))
                {
                    throw new HttpException(400, "Invalid upload GUID.");
                }

                tempFilePath = GetFileUploadPath(uploadCategory, uploadCategoryID, documentTypeDirectory, uploadFileGUID);

                // Append mode creates the temp file when it is missing, so chunks are added in the
                // order the requests arrive.
                using (FileStream serverStreamCreate = File.Open(tempFilePath, FileMode.Append))
                {
                    SaveStream(context.Request.InputStream, serverStreamCreate);
                    serverStreamCreate.Close();
                }
            }

            if (uploadIsLastChunk)
            {
                if (string.IsNullOrEmpty(uploadFileName))
                {
                    throw new HttpException(400, "Missing file name.");
                }

                // When no temp file exists, nothing is renamed or recorded.
                if (File.Exists(tempFilePath))
                {
                    string fileExtension = Path.GetExtension(uploadFileName);
                    string fileName = Path.GetFileNameWithoutExtension(uploadFileName);
                    string verifyFilePath = string.Empty;

                    //É uma extensão diferente para os arquivos PNG's enviados pelo Silverlight, para que assim os mesmos não sejam interpretados erroneamente.
                    //Obs: Caso a extensão enviada no parâmetro uploadFileExtension seja .png, o nome do arquivo passa a usar essa extensão.
                    if (uploadFileExtension == ".png")
                    {
                        // Only the exact, case-sensitive value ".png" triggers the rename. Other
                        // values leave the original extension.
                        uploadFileName = Path.ChangeExtension(uploadFileName, uploadFileExtension);
                        fileExtension = ".png";
                    }

                    verifyFilePath = GetFileUploadPath(uploadCategory, uploadCategoryID, documentTypeDirectory, uploadFileName);

                    //O IF abaixo funciona da seguinte forma, caso existam arquivos com o mesmo nome que o que estamos tentando gravar, ele cria a cópia do novo arquivo com o valor de acordo com os demais arquivos com o mesmo nome. São as famosas (1), (2)...(N)
                    /* Ex: 
                     
                     * 1 - Gravamos primeiro o arquivo Noturno Azul_parte (2).jpg
                     * 
                     * IF (File.Exists(verifyFilePath))
                     * -- verifyFilePath(Noturno Azul_parte (2).jpg) == true
                     * -------> uploadFileName = Noturno Azul_parte (1).jpg, Ou seja, primeiro verifica o nome que é para ser gravado(Noturno Azul_parte (2).jpg), se existir, muda para (1)...
                     * -- verifyFilePath (Noturno Azul_parte (1).jpg) == false
                     * --- File.Move(tempFilePath, verifyFilePath) Logo irá gravar Noturno Azul_parte (1).jpg e não o Noturno Azul_parte (2).jpg
                     
                     * 2 - Tentamos Gravar novamente o arquivo Noturno Azul_parte (2).jpg
                     * 
                     * IF (File.Exists(verifyFilePath))
                     * -- verifyFilePath(Noturno Azul_parte (2).jpg) == true
                     * -------> uploadFileName = Noturno Azul_parte (1).jpg, Ou seja, primeiro verifica o nome que é para ser gravado(Noturno Azul_parte (2).jpg), se existir, muda para (1)...
                     * -- verifyFilePath (Noturno Azul_parte (1).jpg) == true
                     * -------> E faz um Regex para tratar os casos em que já existam arquivos com nomes com Noturno Azul_parte (1).jpg, Noturno Azul_parte (2).jpg, Noturno Azul_parte (3).jpg...
                     * -------------> O mesmo pega o arquivo de maior numeração dentre os arquivos verificados. E o próximo será sempre (final+1)
                     * -------------> Logo adiciona o (3) no nome e grava de fato o Noturno Azul_parte (3).jpg  
                     */

                    if (File.Exists(verifyFilePath))
                    {
                        //Captura o padrão dos arquivos da forma descrita acima.
                        string searchPattern = WebConfigurationManager.AppSettings["RegExp.GetFileConsecutive"];

                        //Prepara o padrão para verificar se existe algum arquivo com o mesmo nome, ordenar e retornar o de maior ordenação
                        Regex pattern = new Regex(searchPattern);

                        // The pattern comes from configuration. When it matches, the whole matched
                        // text (group 0) is cut from the name to get the base name for numbering.
                        Match coincidence = pattern.Match(uploadFileName);

                        //Quando o nome casa com o padrão, retira-se o trecho casado (a numeração e a extensão).
                        if (coincidence.Success)
                        {
                            fileName = uploadFileName.Replace(coincidence.Groups[0].ToString(), string.Empty);
                            fileName = fileName.Trim();
                        }

                        finalPath = GetFileUploadPath(uploadCategory, uploadCategoryID, documentTypeDirectory, string.Empty);

                        //Nome dos arquivos com trecho "NOMEARQUIVO (x).extensao", o mesmo se difere pois o caminho que são guardados arquivos de totos os tipos são os mesmos, porem estão em pastas diferentes por tag de documentos. Ex: HybridUploader/HybridUploader.Web/Documents/Customer/172341/Imagens | HybridUploader/HybridUploader.Web/Documents/Customer/172341/DocumentosTécnicos | HybridUploader/HybridUploader.Web/Documents/Customer/172341/Orçamentos       
                        string[] allCopies = Directory.GetFiles(finalPath, fileName + " (*)" + uploadFileExtension, SearchOption.TopDirectoryOnly);

                        //Faz o teste contrario, por meio do GUID os arquivos que se repetem são desconsiderados por questões de segurança, mas ainda assim o paliativo de retirar o (x) é para desconsiderar casos de usuarios maliciosos.
                        if (allCopies.Length > 0)
                        {
                            // The number is one above the highest existing copy. For example,
                            // copies (1), (2) and (5) give "name (6).ext".
                            int highestValue = GetHighestValue(allCopies);
                            uploadFileName = string.Format("{0} ({1}){2}", fileName, highestValue, fileExtension);
                        }
                        else
                        {
                            // The plain name is taken but no numbered copy exists, so numbering
                            // starts at (1).
                            uploadFileName = fileName + " (1)" + fileExtension;
                        }

                        verifyFilePath = GetFileUploadPath(uploadCategory, uploadCategoryID, documentTypeDirectory, uploadFileName);
                    }

                    // The temp GUID file takes its final name here. File.Move throws if the
                    // destination already exists.
                    File.Move(tempFilePath, verifyFilePath);

                    // The content type is looked up in app settings under the extension key, e.g.
                    // ".png". It is null when no such key exists.
                    content_type = WebConfigurationManager.AppSettings[uploadFileExtension];

                    SaveInDataBase(uploadCategory, uploadCategoryID, uploadFileName, verifyFilePath, uploadFileDescription, content_type);
                }
            }
        }

        /// <summary>
        /// SaveInDataBase
        /// </summary>
        /// <param name="uploadCategory">uploadCategory</param>
        /// <param name="uploadCategoryID">uploadCategoryID</param>
        /// <param name="uploadFileName">uploadFileName</param>
        /// <param name="finalPath">finalPath</param>
        /// <param name="uploadFileDescription">uploadFileDescription</param>
        /// <param name="fileContentType">fileContentType</param>
        private void SaveInDataBase(string uploadCategory, string uploadCategoryID, string uploadFileName, string finalPath, string uploadFileDescription, string fileContentType)
        {
            SqlParameter[] arg = new SqlParameter[6]{
                new SqlParameter("@UploadCategory", SqlDbType.NVarChar, 50) { Value = uploadCategory },
                new SqlParameter("@UploadCategoryID", SqlDbType.NVarChar, 50) { Value = uploadCategoryID },
                new SqlParameter("@FileName", SqlDbType.NVarChar, 255) { Value = uploadFileName },
                new SqlParameter("@FinalPath", SqlDbType.NVarChar, 1000) { Value = finalPath },
                new SqlParameter("@Description", SqlDbType.NVarChar, 1000) { Value = uploadFileDescription },
                new SqlParameter("@ContentType", SqlDbType.NVarChar, 100) { Value = fileContentType }
            };

            // All values go to the "iDocument" stored procedure as typed parameters, never
            // concatenated into SQL text.
            new MSSQLHelper().ExecuteNonQuery("iDocument", CommandType.StoredProcedure, arg);
        }

        /// <summary>
        /// GetHighestValue
        /// </summary>
        /// <param name="allCopies">allCopies</param>
        /// <returns>Int</returns>
        private int GetHighestValue(string[] allCopies)
        {
            string searchPattern = WebConfigurationManager.AppSettings["RegExp.GetFileConsecutive"];
            int highestValue = 0;
            int value = 0;

            //Prepara o padrão para verificar se existe algum arquivo com o mesmo nome, ordenar e retornar o de maior ordenação
            Regex pattern = new Regex(searchPattern);
            Match coincidence = null;
            foreach (string copy in allCopies)
            {
                coincidence = pattern.Match(copy);
                // Every file found by the wildcard search must match the configured pattern, with
                // group 1 holding only digits. Otherwise Int32.Parse throws and the upload fails
                // after its chunks were stored.
                value = Int32.Parse(coincidence.Groups[1].ToString());

                if (value > highestValue)
                {
                    highestValue = value;
                }
            }

            // An empty array returns 1. The caller only passes a non-empty one.
            return highestValue + 1;
        }

        /// <summary>
        /// SaveStream
        /// </summary>
        /// <param name="requestInputStream">Stream</param>
        /// <param name="serverStream">FileStream</param>
        private void SaveStream(Stream requestInputStream, FileStream serverStream)
        {
            byte[] buffer = new byte[4096]; //Quantidade de bytes por iteração de "pedacinhos(chunckins)" do arquivo
            int bufferOffSet = 0;
            int bufferCount = buffer.Length;
            int readCount = 0;

            // Read may return fewer bytes than requested. Only readCount bytes are written, and 0
            // marks the end of the request body.
            while ((readCount = requestInputStream.Read(buffer, bufferOffSet, bufferCount)) != 0)
            {
                serverStream.Write(buffer, 0, readCount);
            }
        }

        /// <summary>
        /// GetFileUploadPath
        /// </summary>
        /// <param name="uploadCategory">uploadCategory</param>
        /// <param name="uploadCategoryID">uploadCategoryID</param>
        /// <param name="documentTypeDirectory">documentTypeDirectory</param>
        /// <param name="fileName">fileName</param>
        /// <returns>String</returns>
        private string GetFileUploadPath(string uploadCategory, string uploadCategoryID, string documentTypeDirectory, string fileName)
        {
            StringBuilder fileUploadPath = new StringBuilder();

            string rootServerAplicationDirectory = string.Empty;

            //O sistema realiza uma verificação se existe uma chave no webconfig para a categoria que está sendo pedida. Ex: Path.Customer, Path.Supplier, Path.Project.
            //A intenção da verificação é poder ter no mesmo servidor diferentes logicas de passsagem de var de pasta raiz
            string keyCategory = "Path." + uploadCategory;

            // Without a "Path.<category>" key, the method returns an empty string and no path
            // check runs.
            if (WebConfigurationManager.AppSettings.AllKeys.Contains(keyCategory))
            {
                //Recebe o path do webconfig caso exista alguma key, Ex:  <add key="Path.Customer" value="c:\windows\system32\inetsrv\Documents\Customer" />
                rootServerAplicationDirectory = WebConfigurationManager.AppSettings[keyCategory];

                //Lista de parametros para montar o caminho para a respectiva pasta de gravação Ex: valor da chave + ID da entidade(Cliente, Project ou Supplier) + Tipo de documento + Nome do arquivo
                //Obs: Caso o "fileName" esteja em branco ele então lhe retornará apenas o caminho até a pasta de gravação e não o caminho até o arquivo de fato. É utilizado isso para facilitar checks de pastas.
                fileUploadPath.AppendFormat("{0}{4}{1}{4}{2}{4}{3}", rootServerAplicationDirectory, uploadCategoryID, documentTypeDirectory, fileName, Path.DirectorySeparatorChar);

                // A file name containing a directory part is rejected. So is any combination, such
                // as ".." in the ID or type, that resolves outside the configured root.
                if ((!string.IsNullOrEmpty(fileName) && Path.GetFileName(fileName) != fileName)
                    || !IsWithinDirectory(rootServerAplicationDirectory, fileUploadPath.ToString()))
                {
                    throw new HttpException(400, "Invalid upload path.");
                }
            }

            return fileUploadPath.ToString();
        }

        private static bool IsWithinDirectory(string rootDirectory, string path)
        {
            // An empty root is treated as the root of the current drive.
            string rootFull = Path.GetFullPath(string.IsNullOrEmpty(rootDirectory) ? "\\" : rootDirectory);
            if (!rootFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops a root like "C:\Docs" from also accepting
                // "C:\Docs2\file".
                rootFull += Path.DirectorySeparatorChar;
            }

            // The comparison ignores case, as Windows paths do.
            return Path.GetFullPath(path).StartsWith(rootFull, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsReusable
        {
            // Returning false makes ASP.NET use a new handler instance for each request.
            get { return false; }
        }

        #endregion
    }
}
