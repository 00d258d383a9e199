-- The local database of one campaign workbook; applied each time it is opened.
CREATE TABLE IF NOT EXISTS campaigns (
    id INTEGER, campaign_UID TEXT PRIMARY KEY, campaign_name TEXT, account_name TEXT, status TEXT, launch_date TEXT,
    created_at TEXT, created_by TEXT, updated_at TEXT, updated_by TEXT, bounced INTEGER, cold INTEGER, hot INTEGER,
    lead INTEGER, negative INTEGER, not_contacted INTEGER, lqps INTEGER, campaigner_target INTEGER, researcher_target INTEGER,
    weekly_target INTEGER, campaign_contacts INTEGER, number_of_contacts INTEGER, current_contact_created INTEGER,
    weekly_contact_created INTEGER, companies_created INTEGER, sync_status INTEGER NOT NULL DEFAULT 0, last_sync_time TEXT);

-- revenue, team_size, bed_count and aum have NUMERIC affinity, so that ValidateData's CAST rules tell numbers from text.
CREATE TABLE IF NOT EXISTS contacts (
    id INTEGER PRIMARY KEY AUTOINCREMENT, campaign_UID TEXT, contact_UID TEXT UNIQUE, local_UID TEXT,
    first_name TEXT, last_name TEXT, email TEXT, alternate_email TEXT, title TEXT, department TEXT, contact_number TEXT,
    fax_number TEXT, website TEXT, company_name TEXT, revenue NUMERIC, team_size NUMERIC, bed_count NUMERIC, aum NUMERIC, type TEXT,
    specialties TEXT, vertical TEXT, domain1 TEXT, domain2 TEXT, founded_year TEXT, company_source TEXT, contact_source TEXT,
    address TEXT, city TEXT, state TEXT, zip TEXT, country TEXT, time_zone TEXT, color_code TEXT, status TEXT,
    soft_delete INTEGER NOT NULL DEFAULT 0, sync_status INTEGER NOT NULL DEFAULT 0, is_valid INTEGER NOT NULL DEFAULT 1);

CREATE TABLE IF NOT EXISTS dnc (
    id INTEGER PRIMARY KEY AUTOINCREMENT, campaign_UID TEXT, contact_name TEXT, company_name TEXT, email TEXT,
    website TEXT, website_domain TEXT);

CREATE TABLE IF NOT EXISTS sync_status (
    id INTEGER PRIMARY KEY AUTOINCREMENT, campaign_UID TEXT, sync_type TEXT, start_time TEXT, end_time TEXT, status INTEGER);

CREATE TABLE IF NOT EXISTS settings (key TEXT PRIMARY KEY, value TEXT);
