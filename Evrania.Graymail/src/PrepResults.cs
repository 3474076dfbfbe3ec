/*
 * Builds the summary of a prep run and delivers it as a file and, optionally, as an email.
 * PrepReport holds the run settings and per-mailbox results. It renders them once through a
 * StringTemplate group loaded from an embedded resource and caches the text, so Write and Notify
 * send identical content. MailboxResult carries one mailbox's outcome.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;
using System;
using System.Collections.Generic;
using System.Linq;
using Antlr4.StringTemplate;
using System.IO;
using System.Reflection;

namespace Evrania.Graymail
{
    class PrepReport
    {
        public DateTime Started { get; private set; }
        public string Mailbox { get; private set; }
        public string Input { get; private set; }
        public string Folder { get; private set; }
        public BulkMailFolderLocation Location { get; private set; }
        public string Rule { get; private set; }
        public bool Unread { get; private set; }
        public bool Continue { get; private set; }
        public IEnumerable<MailboxResult> Results { get; private set; }
        /// <summary>
        /// Rendered on first access and then cached; because GenerateReport stamps the completion
        /// time from DateTime.Now, the time shown is when the report is first read, which in
        /// PrepApp is the Write call.
        /// </summary>
        public string Report 
        {
            get
            {
                if( c_report == null )
                {
                    c_report = GenerateReport();
                }

                return c_report;
            }
        }

        private string c_report = null;

        /// <summary>
        /// Manifest resource name of the template group; it has to match the embedded file's
        /// resource path for GetManifestResourceStream to find it.
        /// </summary>
        private static string TEMPLATE = "Evrania.Graymail.Report.prep-report.stg";

        public PrepReport( DateTime started, string mailbox, string input, 
            string folder, BulkMailFolderLocation location, string rule, 
            bool unread, bool cont, IEnumerable<MailboxResult> results )
        {
            Started = started;
            Mailbox = mailbox;
            Input = input;
            Folder = folder;
            Location = location;
            Rule = rule;
            Unread = unread;
            Continue = cont;
            Results = results;
        }

        private string LoadTemplate( string template )
        {
            try
            {
                var assembly = Assembly.GetAssembly( GetType() );

                using( var stream = assembly.GetManifestResourceStream( TEMPLATE ) )
                {
                    using( var reader = new StreamReader( stream ) )
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch( Exception ex )
            {
                throw ex;
            }
        }

        string GenerateReport()
        {
            // The group text uses $ as both start and stop delimiter and has to define a template
            // named main.
            var group = new TemplateGroupString("<string>", LoadTemplate(TEMPLATE), '$', '$');
            var template = group.GetInstanceOf("main");
            template.Add("mailbox", Mailbox);
            template.Add("execution_date", Started.ToShortDateString());
            template.Add("execution_time", Started.ToShortTimeString());
            template.Add("completion_date", DateTime.Now.ToShortDateString());
            template.Add("completion_time", DateTime.Now.ToShortTimeString());
            template.Add("input", Input);
            template.Add("location", Location);
            template.Add("folder", Folder);
            template.Add("rule", Rule);
            template.Add("read", !Unread);
            template.Add("continue", Continue);
            // Counts per outcome: results Success, Skipped, Failed, Success give processed 4,
            // prepped 2, skipped 1 and failed 1; Results is enumerated once per count.
            template.Add("processed", Results.Count());
            template.Add("prepped", Results.Where( t => t.Result == PrepResult.Success ).Count());
            template.Add("skipped", Results.Where( t => t.Result == PrepResult.Skipped ).Count());
            template.Add("failed", Results.Where( t => t.Result == PrepResult.Failed ).Count());
            template.Add("results", Results);
            return template.Render();
        }

        public void Write( FileInfo location )
        {
            // Replaces any existing file at that path with the rendered report.
            File.WriteAllText( location.FullName, Report );
        }

        public void Notify( Microsoft.Exchange.WebServices.Data.ExchangeService service, string notify )
        {
            // Clearing impersonation sends the message as the connected account itself rather than
            // as any mailbox the service was impersonating.
            service.ImpersonatedUserId = null;

            var msg = new Microsoft.Exchange.WebServices.Data.EmailMessage( service );
            msg.ToRecipients.Add( notify );
            msg.ReplyTo.Add( "support@vendor.example" );
            msg.Subject = "Evrania Graymail Mailbox Prep Tool - Execution Report";
            // The body is sent as HTML, so the template output goes out as HTML markup.
            msg.Body = new Microsoft.Exchange.WebServices.Data.MessageBody( Microsoft.Exchange.WebServices.Data.BodyType.HTML, Report );
            msg.Send();
        }
    }

    class MailboxResult
    {
        public string Mailbox
        {
            get;
            set;
        }

        public PrepResult Result
        {
            get;
            set;
        }

        /// <summary>
        /// True for every outcome except Failed, so a skipped mailbox also counts as a success.
        /// </summary>
        public bool Success 
        {
            get
            {
                return Result != PrepResult.Failed;
            }
        }

        public string Message 
        {
            get;
            set;
        }
    }
}
