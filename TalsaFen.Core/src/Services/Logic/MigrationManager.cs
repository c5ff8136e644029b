/*
 * Upgrades the local SQL database one schema step at a time, driven by the DataBaseVersion value
 * read through the content repository. Each run raises the IsDataMigrationInProgress flag in
 * browser local storage and reads the current version. It then runs the SQL for that version,
 * writes the next version number into Settings and calls itself again. The chain walks forward
 * until it reaches a version with no branch, and that call clears the flag. The returned bool
 * depends on which branch the first call entered, not on what the later steps did.
 */
using Blazored.LocalStorage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using TalsaFen.Core.Services.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace TalsaFen.Core.Services.Logic
{
    /// <summary>
    /// Holds no state beyond the two injected services; every call reads the version again from the
    /// repository, so the Settings row is the only record of progress.
    /// </summary>
    public class MigrationManager
    {
        IContentRepository _contentRepository;
        ILocalStorageService _localStorageService;
        public MigrationManager(IContentRepository contentRepository, ILocalStorageService localStorageService)
        {
            _contentRepository = contentRepository;
            _localStorageService = localStorageService;
        }
        //This method return true or false in var IsUpdatesRequired to check migration scripts run
        //and accordingly hide or unhide the main data 
        public async Task<bool> ExecuteMigrationScripts()
        {

            // The flag is raised before anything else so other code reading local storage can see
            // that a migration is under way. It is cleared only on the version 0 path and at the
            // final fall-through, so an exception escaping a later step leaves it set to true.
            await _localStorageService.SetItemAsync<bool>("IsDataMigrationInProgress", true);
            // Every branch below is chosen on this value, and each step writes the next number
            // into Settings before recursing, which moves the next call on to the following
            // branch.
            var dbVersion = await _contentRepository.GetCurrentDBVersion();
            // Version 0 runs no SQL: the flag is cleared and true is returned straight away,
            // without recursing.
            if (dbVersion == 0)
            {
                await _localStorageService.SetItemAsync<bool>("IsDataMigrationInProgress", false);
                return true;
                
            }
            else if (dbVersion == 1)
            {
                // Versions 1 and 2 sit inside a try whose catch swallows every exception, so a
                // failing statement never reaches the caller. The version row is replaced before
                // the ALTER runs, so even if the ALTER throws, the stored version has already
                // moved to 2.
                try
                {
                    //migration script for Quick note 
                    //Delete old database version key
                    string delExistscript = "DELETE FROM Settings WHERE Key = 'DataBaseVersion'";
                    // The DELETE removes every DataBaseVersion row and the insert below adds
                    // exactly one, so a single row holding '2' is left.
                    await _contentRepository.ExecuteSQLCommandAsync(delExistscript);
                    //Add new records
                    string script = "INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('DataBaseVersion', '2')";
                    await _contentRepository.ExecuteSQLCommandAsync(script);
                    string FormbitsScript = @"ALTER TABLE Image ADD ParentId TEXT";
                    // Adds the ParentId text column to Image; existing rows get NULL in it.
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                }
                catch (Exception ex)
                {
                }

                // Unlike the branches after it, this one returns true without calling
                // ExecuteMigrationScripts again. The chain stops here with
                // IsDataMigrationInProgress still true, and the next call starts from version 2.
                return true;
            }
            else if (dbVersion == 2)
            {
                try
                {
                    //migration script for Quick note refrerce and settings append
                    //Delete old database version key
                    string delExistscript = "DELETE FROM Settings WHERE Key = 'DataBaseVersion'";
                    // Same delete-then-insert pattern as version 1, this time storing '3'. The
                    // ALTER adding DataQuery to Widget comes after the version write, so a failing
                    // ALTER is swallowed with the version already advanced.
                    await _contentRepository.ExecuteSQLCommandAsync(delExistscript);
                    //Add new records
                    string script = "INSERT OR REPLACE INTO Settings ([Key], [Value]) VALUES('DataBaseVersion', '3')";
                    await _contentRepository.ExecuteSQLCommandAsync(script);
                    string FormbitsScript = @"ALTER TABLE Widget ADD DataQuery Text";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                }
                catch (Exception ex)
                {
                }
                // The recursion continues the chain from version 3 onward, and this call returns
                // true whatever the inner calls return. Example: starting at 2, the calls run
                // steps 2 through 13; the innermost call clears the flag and returns false, and
                // the outermost still returns true.
                await ExecuteMigrationScripts();
                return true;
            } 
            else if(dbVersion == 3)
            {
                try
                {
                    //migration script for peer observation
                    string FormbitsScript = @"UPDATE Form SET Questions = '[{""Id"":1}, {""Id"":8},{""Id"":12},{""Id"":13},{""Id"":9}]' WHERE Id = 4";
                    // Form 4's Questions column holds a JSON array of FormQuestion ids stored as
                    // text. Ids 12 and 13 are added to that list and then inserted below as
                    // LongText questions, and question 8's text is changed. The doubled quotes are
                    // C# verbatim-string escapes, so SQL receives plain "Id" keys.
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                    FormbitsScript = @"UPDATE FormQuestion
                                                SET QuestionText = 'Please give the name of your peer on this occasion'
                                                WHERE Id = 8";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                    FormbitsScript = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
                                                   VALUES (12, 'LongText', 'Please give the contact details of your peer on this occasion')";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                    FormbitsScript = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
                                            VALUES (13, 'LongText', 'Please give the role of your peer on this occasion')";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                    //upgrade version
                    FormbitsScript = @"UPDATE Settings SET Value = 4 WHERE Key = 'DataBaseVersion'";
                    // Unlike versions 1 and 2, this branch bumps the version with an UPDATE on the
                    // existing row, and only after all its other statements; every later branch
                    // follows this pattern.
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                }
                catch (Exception ex)
                {

                }
                // From here on each branch recurses and then returns false, ignoring the inner
                // result, so a first call that starts at version 3 or later always yields false.
                await ExecuteMigrationScripts();
                return false;

            } 
            else if(dbVersion == 4)
            {
                //alter user table
                string FormbitsScript = @"ALTER TABLE User ADD PermissionList TEXT";
                // Version 4 has no try block: if either ALTER on User fails, the exception leaves
                // the method, the version stays at 4 and IsDataMigrationInProgress stays true. The
                // same holds for every later branch.
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"ALTER TABLE User ADD UserToken TEXT";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                //upgrade version
                FormbitsScript = @"UPDATE Settings SET Value = 5 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                await ExecuteMigrationScripts();
                return false;

            }
            else if (dbVersion == 5) // Rev 10
            {
                // Adds the Options column to FormQuestion; the version 11 step later inserts
                // question 28 with a value in this column, so that insert depends on this step
                // having run first.
                string FormbitsScript = @"ALTER TABLE FormQuestion ADD Options TEXT";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"ALTER TABLE User ADD CPDYear TEXT";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                //upgrade version
                FormbitsScript = @"UPDATE Settings SET Value = 6 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                // Subscriber-type users are switched to unauthorised and not current only when the
                // RootParentId application resource equals this exact id; other apps skip both
                // updates. The cast expects that resource to be a string.
                if ((string)Application.Current.Resources["RootParentId"] == "2958B82C-F178-4975-924A-D7E4572DF252")
                {
                    FormbitsScript = @"UPDATE User SET IsAuthorized = 0 WHERE LoginType = 'Subscriber'";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                    FormbitsScript = @"UPDATE User SET IsCurrentUser = 0 WHERE LoginType = 'Subscriber'";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                }

                // The brackets around Group let it be used as a column name, since GROUP is an SQL
                // keyword.
                FormbitsScript = @"ALTER TABLE Folder ADD [Group] TEXT";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                await ExecuteMigrationScripts();
                return false;

            }
            else if (dbVersion == 6) //Rev 11
            {
                // Version 6 adds columns across Folder, User and Structure, reshapes form 4's
                // question list and inserts questions 24 to 26, which that list now names. The
                // list is a JSON string, so it can name ids before their FormQuestion rows exist.
                string FormbitsScript = @"ALTER TABLE Folder ADD [Group] TEXT";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"ALTER TABLE User ADD UserToken TEXT";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"ALTER TABLE User ADD ActiveCPDYear TEXT";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"ALTER TABLE Structure ADD [Group] TEXT";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"ALTER TABLE User ADD VALMEMEXUserId int";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                // Form 4 now lists questions 1, 8, 13, 24, 25, 26 and 9 in that order; question 12
                // from the version 3 step is dropped from the list, but its FormQuestion row is
                // left in place.
                FormbitsScript = @"UPDATE Form SET Questions = '[{""Id"":1},{""Id"":8},{""Id"":13},{""Id"":24},{""Id"":25},{""Id"":26},{""Id"":9}]' WHERE Id = 4";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
                                        VALUES(24, 'LongText', 'Please give the organisation of your peer on this occasion')";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
	                                    VALUES (25, 'LongText', 'Please give the telephone number of your peer on this occasion')";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
	                                    VALUES (26, 'LongText', 'Please give the email address of your peer on this occasion')";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                // Existing UserContent rows get -1 in Deleted because of the column default, while
                // the Folder.Deleted column added at version 9 defaults to 0.
                FormbitsScript = @"ALTER TABLE UserContent ADD Deleted integer default -1";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"ALTER TABLE UserContent ADD CpdGuid TEXT";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                FormbitsScript = @"UPDATE Settings SET Value = 7 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                await ExecuteMigrationScripts();
                return false;

            } 
            else if (dbVersion == 7)  //Rev 12
            {
                // Adds ContentPublishingType to Folder; the version 8 step later writes text
                // values such as 'FeedBased' into it.
                string FormbitsScript = @"ALTER TABLE Folder ADD ContentPublishingType integer";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                // Question 27 uses the VerifiedEmail input type with the same wording as question
                // 26. The form update below swaps 26 for 27 in form 4's list and leaves the rest
                // as it was after version 6.
                FormbitsScript = @"INSERT INTO FormQuestion (Id, InputType, QuestionText)
                                        VALUES(27, 'VerifiedEmail', 'Please give the email address of your peer on this occasion')";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"UPDATE Form SET Questions = '[{""Id"":1},{""Id"":8},{""Id"":13},{""Id"":24},{""Id"":25},{""Id"":27},{""Id"":9}]' WHERE Id = 4";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                FormbitsScript = @"UPDATE Settings SET Value = 8 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                await ExecuteMigrationScripts();
                return false;

            }
            else if (dbVersion == 8) //Rev 13
            {
                // Version 8 sets ContentPublishingType on master folders that still have none,
                // with the value chosen by the RootParentId the app runs under; an app matching
                // neither id leaves the column NULL. Example: under the first id a master folder
                // with NULL gets 'IssueBasedTOC', under the second it gets 'FeedBased'.
                string FormbitsScript;
                if ((string)Application.Current.Resources["RootParentId"] == "63819644-076B-4604-B1FE-CABA97CC3057")
                {
                    FormbitsScript = @"UPDATE Folder SET ContentPublishingType = 'IssueBasedTOC' WHERE ContentPublishingType IS NULL AND IsMasterFolder = 1";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                }
                else if ((string)Application.Current.Resources["RootParentId"] == "2958B82C-F178-4975-924A-D7E4572DF252")
                {
                    FormbitsScript = @"UPDATE Folder SET ContentPublishingType = 'FeedBased' WHERE ContentPublishingType IS NULL AND IsMasterFolder = 1";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                }
                // This change to question 6's text applies to every app, whatever its
                // RootParentId.
                FormbitsScript = @"UPDATE FormQuestion SET QuestionText = 'Describe an unplanned event or activity that enabled you to learn something new or refresh your knowledge or skills' WHERE Id = 6";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                if ((string)Application.Current.Resources["RootParentId"] == "2958B82C-F178-4975-924A-D7E4572DF252")
                {
                    // Only under the second RootParentId is question 10's wording replaced and
                    // form 5 cut down to questions 1 and 10.
                    FormbitsScript = @"UPDATE FormQuestion SET QuestionText = 'Provide us with a reflective account of how you met one or more of the standards for pharmacy professionals. The GPhC will tell you which standard(s) to choose from each year' WHERE Id = 10";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                    FormbitsScript = @"UPDATE Form SET Questions = '[{""Id"":1},{""Id"":10}]' WHERE Id = 5";
                    await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                }

                FormbitsScript = @"UPDATE Settings SET Value = 9 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                await ExecuteMigrationScripts();
                return false;

            }
            else if (dbVersion == 9)  //Rev 15
            {
                // Version 9 adds Folder.Deleted with default 0, so every existing folder reads as
                // 0.
                string FormbitsScript = @"ALTER TABLE Folder ADD Deleted integer default 0";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                // Users whose Id is longer than 80 characters are signed out: one statement clears
                // both IsAuthorized and IsCurrentUser.
                FormbitsScript = @"UPDATE User SET IsAuthorized = 0, IsCurrentUser = 0 WHERE length(Id) > 80";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                // Creates the ErrorLog table; declaring Id as integer primary key makes it the row
                // id, so inserts can omit it and get a number assigned automatically.
                FormbitsScript = @"CREATE TABLE ErrorLog(
                                                Id integer primary key,
                                                ExceptionMessage text,
                                                StackTrace text,
                                                DateStamp text,
                                                AppId text)";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"UPDATE Settings SET Value = 10 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);

                await ExecuteMigrationScripts();
                return false;

            }
            else if (dbVersion == 10)  //Rev 17
            {
                // Version 10 makes no schema change; it only moves the stored version to 11 so the
                // chain continues.
                string FormbitsScript = @"UPDATE Settings SET Value = 11 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                await ExecuteMigrationScripts();
                return false;

            }
            else if (dbVersion == 11)  //Rev 17
            {
                // Inserts select-list question 28. Its Options column holds a JSON array whose
                // entries each carry a string Id, a Name and a numeric Value, stored exactly as
                // written.
                string FormbitsScript = @"INSERT INTO FormQuestion (Id, InputType, QuestionText, Options) VALUES(28, 'SelectList', 'Type of activity', '[   {""Id"":""1"", ""Name"":    ""Achieve Chartered status (such as RCSP, RSES etc.) (Admitted)"",""Value"": 1 }, {""Id"":""2"", ""Name"":    ""Attend exhibitions / trade shows (such as CTX, IFSEC, ISX, ST21 etc.) (1 exhibition day)"",""Value"": 1 }, {""Id"":""3"", ""Name"":    ""Attend exhibitions to represent/promote security organisations (IFSEC, CTX, ISX, ST21 etc.) (2 hours)"",""Value"": 1 }, {""Id"":""4"", ""Name"":    ""Attend Institute and CPD/ATP Partner events (1 learning hour)"",""Value"": 2 }, {""Id"":""5"", ""Name"":    ""Attend other security/management events (training courses, lectures, workshops, conferences, seminars) (1 learning hour)"",""Value"": 1 }, {""Id"":""6"", ""Name"":    ""Attend webinars/MOOCs (1 learning hour)"",""Value"": 1 }, {""Id"":""7"", ""Name"":    ""Chair an event or meeting (1 hour)"",""Value"": 1 }, {""Id"":""8"", ""Name"":    ""CSyP: Attend CSPRA meetings (1 hour)"",""Value"": 1 }, {""Id"":""9"", ""Name"":    ""CSyP: Complete DAR/EOI assessments for RCSP admittance (1 assessment)"",""Value"": 1 }, {""Id"":""10"", ""Name"":    ""CSyP: Interview an RCSP applicant (1 interview)"",""Value"": 3 }, {""Id"":""11"", ""Name"":    ""CSyP: Undertake RCSP development work, sub-groups, research (1 hour)"",""Value"": 1 }, {""Id"":""12"", ""Name"":    ""Deliver a presentation (1 presentation)"",""Value"": 1 }, {""Id"":""13"", ""Name"":    ""Deliver a training course (1 learning hour)"",""Value"": 1 }, {""Id"":""14"", ""Name"":    ""Develop programmes and projects aimed at helping/educating others (1 hour)"",""Value"": 1 }, {""Id"":""15"", ""Name"":    ""Develop/assess course work or develop/mark examination papers (1 hour)"",""Value"": 1 }, {""Id"":""16"", ""Name"":    ""Give a magazine interview (1 interview)"",""Value"": 1 }, {""Id"":""17"", ""Name"":    ""Introduce a new member to the organisation/association (1 new joiner)"",""Value"": 1 }, {""Id"":""18"", ""Name"":    ""Join a recognised security organisation or association (Admitted)"",""Value"": 1 }, {""Id"":""19"", ""Name"":    ""Judge industry sector awards (1 hours)"",""Value"": 1 }, {""Id"":""20"", ""Name"":    ""Make other contributions to security or management (1 hour)"",""Value"": 1 }, {""Id"":""21"", ""Name"":    ""Organise security or management educational event or exhibition stand (1 event)"",""Value"": 1 }, {""Id"":""22"", ""Name"":    ""Participate in Board/committee work as a volunteer  (1 hour)"",""Value"": 1 }, {""Id"":""23"", ""Name"":    ""Participate in mentoring and/or shadowing activity (1 hour)"",""Value"": 1 }, {""Id"":""24"", ""Name"":    ""Participate remotely in discussion forums, online customer/student surveys etc. (1 hour)"",""Value"": 1 }, {""Id"":""25"", ""Name"":    ""Providing ad hoc security/management/specialist advice (1 hour)"",""Value"": 1 }, {""Id"":""26"", ""Name"":    ""Qual: Achieve BeltaTix Level 3 : Certificate in Security Management (Complete)"",""Value"": 3 }, {""Id"":""27"", ""Name"":    ""Qual: Achieve BeltaTix Level 5: Diploma in Security Management (Complete)"",""Value"": 5 }, {""Id"":""28"", ""Name"":    ""Qual: Achieve BeltaTix Level 7 : Advanced Diploma in Security Management (Complete)"",""Value"": 7 }, {""Id"":""29"", ""Name"":    ""Qual: Gain a Level 2 security/management qualification (1 qualification)"",""Value"": 2 }, {""Id"":""30"", ""Name"":    ""Qual: Gain a Level 3 security/management qualification (1 qualification)"",""Value"": 3 }, {""Id"":""31"", ""Name"":    ""Qual: Gain a Level 4 security/management qualification (1 qualification)"",""Value"": 4 }, {""Id"":""32"", ""Name"":    ""Qual: Gain a Level 5 security/management qualification (1 qualification)"",""Value"": 5 }, {""Id"":""33"", ""Name"":    ""Qual: Gain a Level 6 security/management qualification (1 qualification)"",""Value"": 6 }, {""Id"":""34"", ""Name"":    ""Qual: Gain a Level 7 security/management qualification (1 qualification)"",""Value"": 7 }, {""Id"":""35"", ""Name"":    ""Qual: Gain a Level 8 security/management qualification (1 qualification)"",""Value"": 8 }, {""Id"":""36"", ""Name"":    ""Qual: Study BeltaTix Level 3: Certificate in Security Management - per hour of study (1 hour)"",""Value"": 1 }, {""Id"":""37"", ""Name"":    ""Qual: Study BeltaTix Level 5: Diploma in Security Management - per hour of study (1 hour)"",""Value"": 1 }, {""Id"":""38"", ""Name"":    ""Qual: Study BeltaTix Level 7: Advanced Diploma in Security Management - per hour of study (1 hour)"",""Value"": 1 }, {""Id"":""39"", ""Name"":    ""Read general trade magazines, websites, journals, books, texts, podcasts (2 hours)"",""Value"": 1 }, {""Id"":""40"", ""Name"":    ""Read reference/text books (not for a qualification) (1 hour)"",""Value"": 1 }, {""Id"":""41"", ""Name"":    ""Read/study for a recognised security/risk/management qualification (1 hour)"",""Value"": 1 }, {""Id"":""42"", ""Name"":    ""Serve as a Justice of the Peace, Miltary Reserves/Cadet Leader, Special Constable or similar (1 hour)"",""Value"": 1 }, {""Id"":""43"", ""Name"":    ""BeltaTix: Participate in #NextGen initiatives (1 hour)"",""Value"": 1 }, {""Id"":""44"", ""Name"":    ""BeltaTix: Participate in SIG, VB, MMAG, MEMG  or other BeltaTix committee work (1 hour)"",""Value"": 1 }, {""Id"":""45"", ""Name"":    ""BeltaTix: Read the Quarterly BeltaTix magazine & any special editions (1 edition)"",""Value"": 1 }, {""Id"":""46"", ""Name"":    ""BeltaTix: Revalidate to higher grade of organisation membership (1 revalidation)"",""Value"": 1 }, {""Id"":""47"", ""Name"":    ""BeltaTix: Study on a course provided by a BeltaTix Approved Training Provider (1 hour)"",""Value"": 1 }, {""Id"":""48"", ""Name"":    ""BeltaTix: Study on a BeltaTix Amica training course (1 hour)"",""Value"": 1 }, {""Id"":""49"", ""Name"":    ""BeltaTix: Study on a BeltaTix Perpetuity Arc training course (1 hour)"",""Value"": 1 }, {""Id"":""50"", ""Name"":    ""Train as First Aider/ Mental Health First Aider (1 hour)"",""Value"": 1 }, {""Id"":""51"", ""Name"":    ""Undertake security/management research (not for a qualification) (1 hour)"",""Value"": 1 }, {""Id"":""52"", ""Name"":    ""Undertake security/risk assessments as a volunteer (1 assessment)"",""Value"": 1 }, {""Id"":""53"", ""Name"":    ""Win official recognition or award (1 award)"",""Value"": 1 }, {""Id"":""54"", ""Name"":    ""Write / research a presentation  (1 hour)"",""Value"": 1 }, {""Id"":""55"", ""Name"":    ""Write newsletter articles, blogs, web page content  (1 article)"",""Value"": 1 }, {""Id"":""56"", ""Name"":    ""Write personal references/award nominations (1 reference)"",""Value"": 1 }, {""Id"":""57"", ""Name"":    ""Write reference books/papers (1 hour)"",""Value"": 1 } ]')";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                // Form 7's list now places the new question 28 third, between 14 and 17.
                FormbitsScript = @"UPDATE Form SET Questions = '[{""Id"":1},{""Id"":14},{""Id"":28},{""Id"":17},{""Id"":18},{""Id"":19},{""Id"":21 }]' WHERE Id = 7";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"UPDATE Settings SET Value = 12 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                await ExecuteMigrationScripts();
                return false;

            }
            else if (dbVersion == 12)  //Version 1.0.5 Rev 17
            {
                // Version 12 only rewrites question 17's text, then bumps the version to 13.
                string FormbitsScript = @"UPDATE FormQuestion SET QuestionText = 'A brief description of the activity you are adding to your record (*Optional)' WHERE Id = 17";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"UPDATE Settings SET Value = 13 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                await ExecuteMigrationScripts();
                return false;

            }
            else if (dbVersion == 13)  //Version 1.0.6 QA 2.0.25
            {
                // Version 13 adds Folder.[Order] with default 0, bracketed because ORDER is an SQL
                // keyword, so existing folders all get 0. After the bump to 14, the recursive call
                // finds no matching branch and falls through to the end.
                string FormbitsScript = @"ALTER TABLE Folder ADD [Order] integer default 0";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                FormbitsScript = @"UPDATE Settings SET Value = 14 WHERE Key = 'DataBaseVersion'";
                await _contentRepository.ExecuteSQLCommandAsync(FormbitsScript);
                await ExecuteMigrationScripts();
                return false;

            }

            // Reached only when the version matches none of 0 through 13; besides version 0, this
            // is the one place that clears the flag. Example: a database already at 14 makes no
            // SQL calls here and returns false at once.
            await _localStorageService.SetItemAsync<bool>("IsDataMigrationInProgress", false);
            return false;
        }
    }
}
