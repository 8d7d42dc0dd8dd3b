/*
 * Runs the client side of a question-and-answer help feature on top of a remote content service.
 * InsertNewQuestion and ReplyQuestion copy form parameters into a JSON object, add the current
 * nickname and send it through RequestService. Only when the server answers with code 1 do they
 * queue uploads of files that AddAttach earlier copied into the question file folder. MakeAnswers
 * fills named HTML templates from the server's answer, body and attachment arrays, and the chat
 * methods regroup attachments under the bodies they belong to. ReturnJsonResult builds the {code,
 * msg} replies that several methods hand back.
 */
using HttpServer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using RalsaRio.Interfaces;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace RalsaRio.Help.Models
{
	public class HelpModel
	{
		/// <summary>
		/// Shared counter used in the id of each interaction button MakeAnswers emits. The static
		/// constructor sets it to 3, and it grows by one per button across all calls, so button ids
		/// differ between pages built in the same process.
		/// </summary>
		private static int anchor;

		static HelpModel()
		{
			HelpModel.anchor = 3;
		}

		public HelpModel()
		{
		}

		/// <summary>
		/// Returns the raw server reply unless its code is -1 or 4; those two codes are replaced by
		/// fixed error replies built with ReturnJsonResult. Exceptions from parsing or from
		/// JObject.Add are not caught here.
		/// </summary>
		public static string InsertNewQuestion(IParameterCollection paras)
		{
			JObject jObject = new JObject();
			foreach (IParameter para in paras)
			{
				if (para.Name != "questioncontent")
				{
					jObject.Add(para.Name, para.Value);
				}
				else
				{
					// Every occurrence of the local web server URL is stripped from the content,
					// so the stored text does not carry this client's server address.
					jObject.Add(para.Name, paras["questioncontent"].Replace(GlobalStates.WebServerUrl, ""));
				}
			}
			// Added after the loop, so a request parameter already named nickname would make
			// JObject.Add throw for a duplicate property.
			jObject.Add("nickname", GlobalStates.NickName);
			string reply = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "InsertNewQuestion", new string[] { JsonConvert.SerializeObject(jObject) });
			jObject = JObject.Parse(reply);
			// Uploads are queued only after the server accepted the post, so a rejected question
			// leaves its copied files local.
			if (jObject["code"].Value<int>() == 1)
			{
				// The atts parameter holds JSON objects separated by '|', each with the filepath
				// field that AddAttach returns in its msg. For example, two such objects joined by
				// '|' queue two uploads with type=1.
				string[] atts = paras["atts"].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < atts.Length; i++)
				{
					string att = atts[i];
					JObject attJson = JObject.Parse(att);
					GlobalServices.UploadService.AddUploadTask(attJson["filepath"].Value<string>(), string.Concat(GlobalConstants.UploadURL, "?Overwrite=false&path=ques&type=1"));
				}
				// Context images are separated by "||", and only each file name is kept and
				// rebuilt under QuestionFilePath. For example, "a/b/x.png" uploads
				// QuestionFilePath\x.png, without the type=1 flag that attachments get.
				string[] contextImgs = paras["contextImgs"].Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
				for (int j = 0; j < contextImgs.Length; j++)
				{
					string img = contextImgs[j];
					string fileName = Path.GetFileName(img);
					GlobalServices.UploadService.AddUploadTask(string.Concat(GlobalConstants.QuestionFilePath, "\\", fileName), string.Concat(GlobalConstants.UploadURL, "?Overwrite=false&path=ques"));
				}
			}
			if (jObject["code"].Value<int>() == -1)
			{
				return HelpModel.ReturnJsonResult(-1, "意外错误，请稍后重试！");
			}
			if (jObject["code"].Value<int>() != 4)
			{
				return reply;
			}
			return HelpModel.ReturnJsonResult(4, "提问次数不足，不能提问！");
		}

		/// <summary>
		/// Checks run in a fixed order: the temp file exists, the extension is permitted, the
		/// original name has at most 30 characters, and the size is at most the limit. The first
		/// failing check decides the error reply. Only a missing file gives code -1; the other
		/// failures give code 0.
		/// </summary>
		public static string AddAttach(HttpFile httpFile)
		{
			string filePath;
			if (File.Exists(httpFile.TempFileName))
			{
				if (GlobalServices.TemplateService.GetIsPermitAtt(Path.GetExtension(httpFile.OriginalFileName)))
				{
					if (httpFile.OriginalFileName.Length <= 30)
					{
						FileInfo fileInfo = new FileInfo(httpFile.TempFileName);
						// 3,145,728 bytes is 3 × 1024 × 1024, so a file of exactly 3 MiB is still
						// accepted.
						if (fileInfo.Length <= 3145728L)
						{
							string md5 = GlobalServices.CommonService.GetMD5Hash(httpFile.TempFileName);
							// The copy is named by the content's MD5 plus the original extension,
							// so identical files map to the same path in the question folder.
							filePath = string.Concat(GlobalConstants.QuestionFilePath, "\\", md5, Path.GetExtension(httpFile.OriginalFileName));
							if (!Directory.Exists(GlobalConstants.QuestionFilePath))
							{
								Directory.CreateDirectory(GlobalConstants.QuestionFilePath);
							}
							// Overwrite is true, so re-adding identical content replaces the
							// earlier copy instead of throwing.
							File.Copy(httpFile.TempFileName, filePath, true);
							// This object becomes msg in a code-1 reply, and its filepath is what
							// the posting methods later read from each atts entry.
							JObject jObject = new JObject();
							jObject.Add("md5", md5);
							jObject.Add("size", fileInfo.Length);
							jObject.Add("filename", httpFile.OriginalFileName);
							jObject.Add("filepath", filePath);
							return HelpModel.ReturnJsonResult(1, jObject);
						}
						else
						{
							return HelpModel.ReturnJsonResult(0, "附件大于 3MB，不能上传！");
						}
					}
					else
					{
						return HelpModel.ReturnJsonResult(0, "文件名长度不能大于30个字符，请修改文件名后再上传！");
					}
				}
				else
				{
					return HelpModel.ReturnJsonResult(0, "文件格式不合法，不能上传！");
				}
			}
			else
			{
				return HelpModel.ReturnJsonResult(-1, "文件不存在！");
			}
		}

		/// <summary>
		/// Same request and upload steps as InsertNewQuestion, but the outcome is reduced to a
		/// bool. True means the server returned code 1 and the uploads were queued. Any exception,
		/// including a failed parse or a duplicate nickname property, is logged and yields false.
		/// </summary>
		public static bool ReplyQuestion(IParameterCollection paras)
		{
			bool sent = false;
			try
			{
				JObject jObject = new JObject();
				foreach (IParameter para in paras)
				{
					if (para.Name != "questioncontent")
					{
						jObject.Add(para.Name, para.Value);
					}
					else
                    {
                        jObject.Add(para.Name, paras["questioncontent"].Replace(GlobalStates.WebServerUrl, ""));
                    }
				}
				jObject.Add("nickname", GlobalStates.NickName);
				string reply = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "ReplyQuestion", new string[] { JsonConvert.SerializeObject(jObject) });
				jObject = JObject.Parse(reply);
				if (jObject["code"].Value<int>() == 1)
				{
					sent = true;
					string[] atts = paras["atts"].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < atts.Length; i++)
					{
						string att = atts[i];
						JObject attJson = JObject.Parse(att);
						GlobalServices.UploadService.AddUploadTask(attJson["filepath"].Value<string>(), string.Concat(GlobalConstants.UploadURL, "?Overwrite=false&path=ques&type=1"));
					}
					string[] contextImgs = paras["contextImgs"].Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
					for (int j = 0; j < contextImgs.Length; j++)
					{
						string img = contextImgs[j];
						string fileName = Path.GetFileName(img);
						GlobalServices.UploadService.AddUploadTask(string.Concat(GlobalConstants.QuestionFilePath, "\\", fileName), string.Concat(GlobalConstants.UploadURL, "?Overwrite=false&path=ques"));
					}
				}
				else
				{
					sent = false;
				}
			}
			catch (Exception exception)
			{
				GlobalServices.CommonService.WriteLog(exception);
			}
			return sent;
		}

		public static string SelectedQuestion(string json)
		{
			// Passes the JSON through unchanged and returns the server's reply string as is.
			return GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "SelectedQuestion", new string[] { json });
		}

		/// <summary>
		/// Builds one filled template per answer and concatenates them. joResult must supply the
		/// bodys array, and it must supply atts and quesext wherever the code reads them.
		/// isResolved selects which forms and buttons appear. Each answer is matched to its
		/// follow-up bodies and attachments by QBodyID. The static anchor counter is advanced as
		/// buttons are emitted.
		/// </summary>
		public static string MakeAnswers(JObject joResult, IEnumerable<JToken> answers, int questionMemberID, int questionID, int isResolved, bool isTopAnswer)
        {
            string answersHtml = "";
			int talkNumber = 0;
			foreach (JToken answer in answers)
			{
				// Reset for each answer, so the first follow-up talk under every answer gets the
				// "odd" class.
				talkNumber = 1;
				string template = "";
				if (!isTopAnswer)
				{
					template = GlobalServices.TemplateService.GetTemplate("question_page_daan");
				}
				else
				{
					template = GlobalServices.TemplateService.GetTemplate("question_page_topdaan");
				}
				// Nicknames are HTML-encoded, but question text is only passed through HtmlDecode,
				// so stored markup is rendered as HTML. Post times use the 'g' pattern, the short
				// date plus short time of the current culture.
				template = template.Replace("{nickname}", WebUtility.HtmlEncode(answer["Nickname"].Value<string>())).Replace("{questiontext}", GlobalServices.CommonService.HtmlDecode(answer["QuestionText"].Value<string>())).Replace("{posttime}", answer["PostTime"].Value<DateTime>().GetDateTimeFormats('g')[0]);
				string atts = "";
				// Checking atts[0] first avoids enumerating a missing or empty atts array.
				if (joResult.SelectToken("atts[0]") != null)
				{
					foreach (JToken att in joResult["atts"].Where<JToken>((JToken a) => (int)a["QBodyID"] == (int)answer["QBodyID"]))
					{
						string path = WebUtility.HtmlEncode(att["CRCCode"].Value<string>().Trim());
						// For Filename "a.pdf" and CRCCode "abc ", the link path becomes "abc.pdf"
						// and the link class is "pdf".
						string ext = WebUtility.HtmlEncode(Path.GetExtension(att["Filename"].Value<string>()).Substring(1));
						string attName = WebUtility.HtmlEncode(att["Filename"].Value<string>());
						// Each attachment yields two links: one that opens the file and one with
						// the saveas parameter for saving it.
						atts = string.Concat(atts, "<a href=\"", GlobalConstants.DownloadURL, "?type=ques&path=", path, ".", ext, "&filename=", WebUtility.UrlEncode(att["Filename"].Value<string>()), "\" target=\"_blank\" class=\"", ext.ToLower(), "\">", attName, "</a>", string.Concat(new string[] { "<a href=\"", GlobalConstants.DownloadURL, "?saveas=&type=ques&path=", path, ".", ext, "&filename=", WebUtility.UrlEncode(att["Filename"].Value<string>()), "\" target=\"_blank\" class=\"othersave\" title=\"另存为\"></a>" }));
					}
				}
				if (!string.IsNullOrEmpty(atts))
				{
					atts = string.Concat("<div class=\"dialogue_ft\"><div class=\"annex\"><span>附件：</span>", atts, "</div></div>");
				}
				template = template.Replace("{atts}", atts);
				int answerMemberID = answer["MemberID"].Value<int>();
				int talkMemberID = 0;
				bool hasMarkText = false;
				string markText = string.Empty;
				string talks = "";
				// Follow-up bodies are those whose ParentID equals this answer's QBodyID.
				foreach (JToken talkBody in joResult["bodys"].Where<JToken>((JToken a) => (int)a["ParentID"] == (int)answer["QBodyID"]))
				{
					// A body of type 2 is shown as the mark text rather than as a talk entry. If
					// there are several, the last one overwrites the earlier ones.
					if ((int)talkBody["QBodyType"] == 2)
					{
						hasMarkText = true;
						markText = GlobalServices.CommonService.HtmlDecode(talkBody["QuestionText"].Value<string>());
					}
					else
					{
						string talk = GlobalServices.TemplateService.GetTemplate("question_page_jiaoliu");
						talk = talk.Replace("{nickname}", WebUtility.HtmlEncode(talkBody["Nickname"].Value<string>())).Replace("{posttime}", talkBody["PostTime"].Value<DateTime>().GetDateTimeFormats('g')[0]).Replace("{questiontext}", GlobalServices.CommonService.HtmlDecode(talkBody["QuestionText"].Value<string>()));
						// talkNumber starts at 1, so talks alternate odd, plain, odd: 1 % 2 = 1
						// gives "odd", and 2 % 2 = 0 gives a plain dd.
						if (talkNumber % 2 == 0)
						{
							talk = string.Concat("<dd>", talk, "</dd>");
						}
						else
						{
							talk = string.Concat("<dd class=\"odd\">", talk, "</dd>");
						}
						talkNumber++;
						string talkAtts = "";
						if (joResult.SelectToken("atts[0]") != null)
						{
							foreach (JToken talkAtt in joResult["atts"].Where<JToken>((JToken a) => (int)a["QBodyID"] == (int)talkBody["QBodyID"]))
							{
								string talkPath = WebUtility.HtmlEncode(talkAtt["CRCCode"].Value<string>().Trim());
								string talkExt = WebUtility.HtmlEncode(Path.GetExtension(talkAtt["Filename"].Value<string>()).Substring(1));
								string talkAttName = WebUtility.HtmlEncode(talkAtt["Filename"].Value<string>());
								talkAtts = string.Concat(talkAtts, "<a href=\"", GlobalConstants.DownloadURL, "?type=ques&path=", talkPath, ".", talkExt, "&filename=", WebUtility.UrlEncode(talkAtt["Filename"].Value<string>()), "\" target=\"_blank\" class=\"", talkExt.ToLower(), "\">", talkAttName, "</a>", string.Concat(new string[] { "<a href=\"", GlobalConstants.DownloadURL, "?saveas=&type=ques&path=", talkPath, ".", talkExt, "&filename=", WebUtility.UrlEncode(talkAtt["Filename"].Value<string>()), "\" target=\"_blank\" class=\"othersave\" title=\"另存为\"></a>" }));
							}
						}
						if (!string.IsNullOrEmpty(talkAtts))
						{
							talkAtts = string.Concat("<div class=\"dialogue_ft\"><div class=\"annex\"><span>附件：</span>", talkAtts, "</div></div>");
						}
						talk = talk.Replace("{atts}", talkAtts);
						talks = string.Concat(talks, talk);
						talkMemberID = talkBody["MemberID"].Value<int>();
					}
				}
				if (!string.IsNullOrEmpty(talks))
				{
					template = template.Replace("{jiaoliu}", talks);
				}
				else
				{
					template = template.Replace("{jiaoliu}", "");
				}
				if (hasMarkText)
				{
					template = template.Replace("{makeprovide}", string.Concat("<div class=\"markanswer clearfloat\"><span></span><p>", markText, "</p></div>"));
				}
				else
				{
					template = template.Replace("{makeprovide}", "");
				}
				string buttons = "";
				string form = "";
				// With isResolved 3, only answers by the member recorded in quesext[0].AMemberID
				// get a form. The question's owner receives the form that carries the ids, and any
				// other viewer receives an empty result template with zero widths.
				if (isResolved == 3)
				{
					if (joResult.SelectToken("quesext[0].QuestionID").Value<string>() != null && joResult.SelectToken("quesext[0].AMemberID").Value<int>() == answer["MemberID"].Value<int>())
					{
						if (GlobalStates.MemberID != questionMemberID)
						{
							string markResult = GlobalServices.TemplateService.GetTemplate("question_page_markresult");
							markResult = markResult.Replace("{solved}", "").Replace("{satisfaction}", "width:0px").Replace("{answerspeed}", "width:0px").Replace("{behavelevel}", "width:0px").Replace("{somesays}", "");
							form = string.Concat(form, markResult);
						}
						else
						{
							string makeSolved = GlobalServices.TemplateService.GetTemplate("question_page_makesolved");
							makeSolved = makeSolved.Replace("{questionid}", questionID.ToString()).Replace("{qbodyid}", answer["QBodyID"].Value<string>()).Replace("{qmemberid}", questionMemberID.ToString()).Replace("{amemberid}", answer["MemberID"].Value<string>());
							form = string.Concat(form, makeSolved);
						}
					}
				}
				// Interaction buttons appear only for the question's owner or this answer's
				// author, and only while isResolved is below 4.
				if ((GlobalStates.MemberID == questionMemberID || GlobalStates.MemberID == (int)answer["MemberID"]) && isResolved < 4)
				{
					int questionType = 2;
					// When the viewer is both the owner and the answerer, type 3 wins because this
					// check comes last.
					if (GlobalStates.MemberID == (int)answer["MemberID"])
					{
						questionType = 3;
					}
					// The button's data-form "a" + QBodyID names the div with id "a" + QBodyID
					// that is appended to form below, which pairs each button with its container.
					object[] parts = new object[] { buttons, "<a href=\"javascript:void(0)\" id=\"bb", HelpModel.anchor, "\" class=\"AnswerAddedBt m_blurbt \" data-form=\"a", (int)answer["QBodyID"], "\" data-json=\"{'type':", questionType, ",'questionid':", questionID, ",'parentid':", (int)answer["QBodyID"], ",'qmemberid':", questionMemberID, ",'amemberid':", (int)answer["MemberID"], "}\">交 流</a>" };
					buttons = string.Concat(parts);
					parts = new object[] { buttons, "<a href=\"javascript:void(0)\" class=\"ImBt m_blurbt\" data-url=\"ralsario://chat?type=", questionType, "&questionid=", questionID, "&answerid=", (int)answer["QBodyID"], "&qmemberid=", questionMemberID, "&amemberid=", (int)answer["MemberID"], "\" >即时对话</a>" };
					buttons = string.Concat(parts);
					parts = new object[] { form, "<div class=\"aboutquestion\" id=\"a", (int)answer["QBodyID"], "\"></div>" };
					form = string.Concat(parts);
					anchor++;
				}
				object[] markParts = null;
				// The mark button is offered only to the answer's author, and only while
				// isResolved is below 3.
				if (GlobalStates.MemberID == (int)answer["MemberID"] && isResolved < 3)
				{
					markParts = new object[] { buttons, "<a href=\"javascript:void(0)\" class=\"MarkAnswer m_blurbt\" data-json=\"{'questionid':", questionID, ",'parentid':", (int)answer["QBodyID"], ",'qmemberid':", questionMemberID, ",'amemberid':", (int)answer["MemberID"], "}\">标记答案</a>" };
					buttons = string.Concat(markParts);
				}
				// With isResolved 4, the stored rating is rendered for each answer whose member
				// matches quesext[0].AMemberID.
				if (isResolved == 4)
				{
					if (joResult.SelectToken("quesext[0].QuestionID").Value<string>() != null && joResult.SelectToken("quesext[0].AMemberID").Value<int>() == answer["MemberID"].Value<int>())
					{
						string solved = "";
						// Solved values other than 0, 1 or 2 leave the label empty.
						switch (joResult.SelectToken("quesext[0].Solved").Value<int>())
						{
							case 0:
							{
								solved = "未解决";
								break;
							}
							case 1:
							{
								solved = "部分解决";
								break;
							}
							case 2:
							{
								solved = "完全解决";
								break;
							}
						}
						string markResult = GlobalServices.TemplateService.GetTemplate("question_page_markresult");
						// Each rating becomes a bar 13 px wide per point; for example, a
						// Satisfaction of 4 gives "width:52px". SomeSays is HTML-encoded before
						// insertion.
						markResult = markResult.Replace("{solved}", solved).Replace("{satisfaction}", string.Concat("width:", (joResult.SelectToken("quesext[0].Satisfaction").Value<int>() * 13), "px")).Replace("{answerspeed}", string.Concat("width:", (joResult.SelectToken("quesext[0].AnswerSpeed").Value<int>() * 13), "px")).Replace("{behavelevel}", string.Concat("width:", (joResult.SelectToken("quesext[0].BehaveLevel").Value<int>() * 13), "px")).Replace("{somesays}", WebUtility.HtmlEncode(joResult.SelectToken("quesext[0].SomeSays").Value<string>()));
						form = string.Concat(form, markResult);
					}
				}
				// The wrapper div is added only when at least one button exists, so answers
				// without buttons get an empty placeholder.
				if (!string.IsNullOrEmpty(buttons))
				{
					buttons = string.Concat("<div class=\"clearfloat button AnswersQQ\">", buttons, "</div>");
				}
				template = template.Replace("{questionbutton}", buttons).Replace("{questionform}", form);
				answersHtml = string.Concat(answersHtml, template);
            }
            return answersHtml;
        }

        /// <summary>
        /// Serializes msg as JSON with ISO dates and splices it into a fixed envelope. For example,
        /// code 0 and msg "x" give {"code":0,"msg":"x"}, and an object msg becomes a nested JSON
        /// object.
        /// </summary>
        public static string ReturnJsonResult(int code, object msg)
		{
			string msgJson = JsonConvert.SerializeObject(msg, new JsonConverter[] { new IsoDateTimeConverter() });
			return string.Concat(new object[] { "{\"code\":", code, ",\"msg\":", msgJson, "}" });
		}

		/// <summary>
		/// Same envelope with an extra result field, serialized the same way.
		/// </summary>
		public static string ReturnJsonResult(int code, object msg, object result)
		{
			string msgJson = JsonConvert.SerializeObject(msg, new JsonConverter[] { new IsoDateTimeConverter() });
			string resultJson = JsonConvert.SerializeObject(result, new JsonConverter[] { new IsoDateTimeConverter() });
			return string.Concat(new object[] { "{\"code\":", code, ",\"msg\":", msgJson, ",\"result\":", resultJson, "}" });
		}

		/// <summary>
		/// Fetches a question's bodies and attaches to each qbody and abody an atts array of the
		/// attachments with the same QBodyID. It then drops the top-level atts array and
		/// reserializes the whole object with ISO dates.
		/// </summary>
		public static string GetQuestionBodyForChat(string json)
		{
			string result;
			try
			{
				string reply = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetQuestionBodyForChat", new string[] { json });
				JObject jObject = JObject.Parse(reply);
				// Without any attachment, the bodies are left without an atts property.
				if (jObject.SelectToken("atts[0]") != null)
				{
					foreach (JObject qbody in jObject["qbodys"])
					{
						JToken atts = JToken.FromObject(jObject["atts"].Where<JToken>((JToken c) => (int)c["QBodyID"] == (int)qbody["QBodyID"]));
						qbody.Add("atts", atts);
					}
					foreach (JObject abody in jObject["abodys"])
					{
						JToken atts = JToken.FromObject(jObject["atts"].Where<JToken>((JToken c) => (int)c["QBodyID"] == (int)abody["QBodyID"]));
						abody.Add("atts", atts);
					}
				}
				// Removing a property that is absent is a no-op, so this runs whether or not atts
				// existed.
				jObject.Remove("atts");
				result = JsonConvert.SerializeObject(jObject, new JsonConverter[] { new IsoDateTimeConverter() });
			}
			catch (Exception exception)
			{
				// Any failure in the request, parse or regrouping is logged, and the caller
				// receives null instead of JSON.
				GlobalServices.CommonService.WriteLog(exception);
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Same regrouping as GetQuestionBodyForChat, applied only to the abodys array. Failures
		/// are logged and yield null.
		/// </summary>
		public static string GetNewAnswerBodyForChat(string json)
		{
			string result;
			try
			{
				string reply = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetNewAnswerBodyForChat", new string[] { json });
				JObject jObject = JObject.Parse(reply);
				if (jObject.SelectToken("atts[0]") != null)
				{
					foreach (JObject abody in jObject["abodys"])
					{
						JToken atts = JToken.FromObject(jObject["atts"].Where<JToken>((JToken c) => (int)c["QBodyID"] == (int)abody["QBodyID"]));
						abody.Add("atts", atts);
					}
				}
				jObject.Remove("atts");
				result = JsonConvert.SerializeObject(jObject, new JsonConverter[] { new IsoDateTimeConverter() });
			}
			catch (Exception exception)
			{
				GlobalServices.CommonService.WriteLog(exception);
				result = null;
			}
			return result;
		}
	}
}
