-- The tables that the site's data layer reads and writes (PostgreSQL).
CREATE TABLE users (
    userid serial PRIMARY KEY,
    nickname varchar(50),
    email varchar(100),
    balance numeric(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE administrators (
    id serial PRIMARY KEY,
    loginname varchar(50) NOT NULL UNIQUE
);

CREATE TABLE project (
    projectid serial PRIMARY KEY,
    projectname varchar(100),
    userid int NOT NULL REFERENCES users,
    duedate timestamp NOT NULL,
    projectgoal numeric(18,2) NOT NULL,
    editor varchar(50),
    status varchar(20) NOT NULL
);

CREATE TABLE projectreward (
    rewardid serial PRIMARY KEY,
    projectid int NOT NULL REFERENCES project,
    description varchar(500)
);

CREATE TABLE projectback (
    id serial PRIMARY KEY,
    projectid int NOT NULL REFERENCES project,
    userid int NOT NULL REFERENCES users,
    rewardid int REFERENCES projectreward,
    amount numeric(18,2) NOT NULL,
    status varchar(20) NOT NULL
);

-- Users who follow a project: they get a notice when it closes.
CREATE TABLE projectnoticesubscribe (
    projectid int NOT NULL REFERENCES project,
    userid int NOT NULL REFERENCES users
);

CREATE TABLE projectnoticeinfo (
    id serial PRIMARY KEY,
    objectid int NOT NULL,
    userid int NOT NULL,
    status varchar(20),
    noticecategory varchar(20),
    createdtime timestamp
);

-- E-mail subscriptions to a project's update mail.
CREATE TABLE subscribe (
    projectid int NOT NULL REFERENCES project,
    email varchar(100) NOT NULL,
    sent boolean NOT NULL DEFAULT false
);

CREATE TABLE message (
    id serial PRIMARY KEY,
    "from" int NOT NULL,
    "to" int NOT NULL,
    projectid int,
    content text,
    msgcategory varchar(20),
    status varchar(20),
    createdby varchar(50),
    createdtime timestamp
);

-- Mails queued to be sent at night.
CREATE TABLE emaillist (
    id serial PRIMARY KEY,
    "to" varchar(100) NOT NULL,
    content text,
    status varchar(20) NOT NULL
);
